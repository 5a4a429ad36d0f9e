/*
 * Command naming the subscription whose license is renewed and the billing cycle to renew it for.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Contracts.Domain;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.RenewLicense;

internal class RenewLicenseRequest : BaseCommand
{
    public RenewLicenseRequest(string subscriptionId, BillingCycle billingCycle)
    {
        SubscriptionId = subscriptionId;
        BillingCycle = billingCycle;
    }

    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string SubscriptionId { get; }

    /// <summary>
    /// The enum is a value type and always holds a value, so the Required check passes for any
    /// member, including the default. The setter lets the cycle change after construction, unlike
    /// SubscriptionId.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public BillingCycle BillingCycle { get; set; }
}
