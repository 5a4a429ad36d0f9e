/*
 * Defines the command that carries everything needed to create a license, with data-annotation
 * attributes that name the localized resources used for labels and error messages. Values are set
 * once in the constructor and exposed through get-only properties, so a request cannot be altered
 * after it is built.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Resources;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.CreateLicense;
internal class CreateLicenseRequest : BaseCommand
{
    /// <summary>
    /// LicenseService relies on this parameter order when it builds the request, and it differs
    /// from the order CreateLicenseUseCase uses to pass the same values on to
    /// License.CreateLicense.
    /// </summary>
    public CreateLicenseRequest(string planId, LicenseMode mode, 
        string email, string subscriptionId, string userId, 
        BillingCycle billingCycle,
        int level, string planSystemName)
    {
        PlanId = planId;
        Mode = mode;
        Email = email;
        SubscriptionId = subscriptionId;
        UserId = userId;
        BillingCycle = billingCycle;
        Level = level;
        PlanSystemName = planSystemName;
    }
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string PlanId { get; }

    /// <summary>
    /// Mode and Email are the only properties with Display names from LicensingResource, so only
    /// their validation messages can use a localized field label.
    /// </summary>
    [Display(Name = nameof(LicensingResource.License_Mode), ResourceType = typeof(LicensingResource)),
    Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public LicenseMode Mode { get; }

    /// <summary>
    /// Email is the only property with a format check: besides Required, it is run through
    /// ValidateEmail, whose message comes from CoreResource.Invalid.
    /// </summary>
    [Display(Name = nameof(LicensingResource.License_Email), ResourceType = typeof(LicensingResource)),
    Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource)),
    ValidateEmail(ErrorMessageResourceName = nameof(CoreResource.Invalid), ErrorMessageResourceType = typeof(CoreResource))]
    public string Email { get; }

    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string SubscriptionId { get; }

    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string UserId { get; }
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]

    public BillingCycle BillingCycle { get; }
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]  
    public int Level { get; }
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string PlanSystemName { get; }
}
