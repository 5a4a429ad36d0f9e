/*
 * Defines the query for every license owned by one user, returning a sequence of GetLicenseDto;
 * the optional QueryOptions go to BaseQuery and default to null.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.GetUserLicenses;
internal class GetUserLicensesRequest : BaseQuery<IEnumerable<GetLicenseDto>>
{
    public GetUserLicensesRequest(string userId, QueryOptions? options = null) : base(options)
    {
        UserId = userId;
    }

    public string UserId { get; }
}
