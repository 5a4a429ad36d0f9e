/*
 * Query for one usage, named by its id, within the license that has the given key. The options
 * pass to the base query.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Dtos;
using MediatR;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.GetUsage;

internal class GetUsageRequest : BaseQuery<GetUsageDto>
{
    public GetUsageRequest(string licenseKey, string usageId, QueryOptions? options = null)
        : base(options)
    {
        LicenseKey = licenseKey;
        UsageId = usageId;
    }

    public string LicenseKey { get; }
    public string UsageId { get; }
}
