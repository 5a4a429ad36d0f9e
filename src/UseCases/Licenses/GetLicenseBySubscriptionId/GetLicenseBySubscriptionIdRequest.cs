/*
 * Defines the query that looks a license up by its subscription id rather than its own id,
 * returning a GetLicenseDto; the optional QueryOptions go to BaseQuery and default to null.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.GetLicenseBySubscriptionId;
internal class GetLicenseBySubscriptionIdRequest : BaseQuery<GetLicenseDto>
{
    public GetLicenseBySubscriptionIdRequest(string subscriptionId, QueryOptions? options = null) : base(options)
    {
        SubscriptionId = subscriptionId;
    }

    public string SubscriptionId { get; }
}
