// Stand-in for what the host hands the module: the Plans and Users modules' accessors and the
// signed-in user. The host fills them; nothing is looked up elsewhere.
using System.Collections.Concurrent;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Host;

public class PlanCatalogue : IPlanAccessorService
{
    private readonly ConcurrentDictionary<string, GetPlanDto> _plans = new();

    public void Add(GetPlanDto plan) => _plans[plan.Id] = plan;

    public Task<Result<GetPlanDto>> GetPlanById(string id, QueryOptions? options = null) =>
        Task.FromResult(_plans.TryGetValue(id, out var plan)
            ? Result.Success(plan)
            : Result.Failure<GetPlanDto>([MessagePlaceholder.FormatMessage(nameof(CoreResource.Record_Not_Found),
                typeof(CoreResource), [MessagePlaceholder.CreatePlainText("Plan"), MessagePlaceholder.CreatePlainText(id)])]));

    public Task<string?> GetPlanSystemNameById(string id) =>
        Task.FromResult(_plans.TryGetValue(id, out var plan) ? plan.SystemName : null);
}

public class UserDirectory : IUserAccessorService
{
    private readonly ConcurrentDictionary<string, GetUserDto> _users = new();

    public void Add(GetUserDto user) => _users[user.Id] = user;

    public Task<GetUserDto?> GetUserById(string id) => Task.FromResult(_users.GetValueOrDefault(id));
}

public class CurrentUser : ICurrentUser
{
    private readonly HashSet<string> _grantedResources = [];

    public string Id { get; set; } = "";

    public void Grant(string resourceName) => _grantedResources.Add(resourceName);

    public bool IsGranted(string resourceName) => _grantedResources.Contains(resourceName);
}
