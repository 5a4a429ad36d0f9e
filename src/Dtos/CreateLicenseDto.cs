/*
 * Input for creating a license, carrying every value the License factory takes except the
 * encryption service. Data-annotation attributes mark each field as required and supply localized
 * display names and error messages from the resource types.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Licensing.Resources;

using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.Dtos;

public class CreateLicenseDto
{
	[Display(Name = "License_Mode", ResourceType = typeof(LicensingResource))]
	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public LicenseMode Mode { get; set; }

	[Display(Name = "License_Email", ResourceType = typeof(LicensingResource))]
	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	[ValidateEmail(ErrorMessageResourceName = "Invalid", ErrorMessageResourceType = typeof(CoreResource))]
	public string Email { get; set; }

	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public string SubscriptionId { get; set; }

	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public string PlanId { get; set; }

	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public string UserId { get; set; }

	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public BillingCycle BillingCycle { get; set; }

	/// <summary>
	/// Required on a non-nullable int always passes, since a missing value binds as 0; the same
	/// holds for the enum fields Mode and BillingCycle.
	/// </summary>
	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public int Level { get; set; }

	[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
	public string PlanSystemName { get; set; }
}
