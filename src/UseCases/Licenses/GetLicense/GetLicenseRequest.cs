/*
 * Defines the query for one license by its own id, returning a GetLicenseDto; the optional
 * QueryOptions go straight to BaseQuery and default to null.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.GetLicense;
internal class GetLicenseRequest : BaseQuery<GetLicenseDto>
{
    public GetLicenseRequest(string id, QueryOptions? options = null) : base(options)
    {
        Id = id;
    }

    public string Id { get; }
}
