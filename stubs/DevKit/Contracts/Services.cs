// Stand-in for the DevKit framework: the services through which modules call each other.
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Contracts.Services;

public interface IUserAccessorService
{
    /// <summary>
    /// Null when there is no such user.
    /// </summary>
    Task<GetUserDto?> GetUserById(string id);
}

public interface IPlanAccessorService
{
    Task<Result<GetPlanDto>> GetPlanById(string id, QueryOptions? options = null);

    Task<string?> GetPlanSystemNameById(string id);
}

public interface ILicenseAccessorService
{
    Task<string> GetLicenseIdBySubscriptionId(string subscriptionId);
}
