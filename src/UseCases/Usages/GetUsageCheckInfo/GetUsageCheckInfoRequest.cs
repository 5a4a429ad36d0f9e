/*
 * Query naming a usage by id and the license key it belongs to, for signed check-in timing. The
 * constructor takes the usage id first.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.GetUsageCheckInfo;

internal class GetUsageCheckInfoRequest : BaseQuery<GetUsageCheckInfoDto>
{
    public GetUsageCheckInfoRequest(string usageId, string licenseKey, QueryOptions? options = null) : base(options)
    {
        UsageId = usageId;
        LicenseKey = licenseKey;
    }

    public string LicenseKey { get; }
    public string UsageId { get; }
}
