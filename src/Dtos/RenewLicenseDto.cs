/*
 * Input naming a subscription and a billing cycle; the cycle is the same type License.Renew takes
 * to extend the current expiry.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Resources;

using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.Dtos;

public class RenewLicenseDto
{
	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public string SubscriptionId { get; set; }

	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public BillingCycle BillingCycle { get; set; }
}
