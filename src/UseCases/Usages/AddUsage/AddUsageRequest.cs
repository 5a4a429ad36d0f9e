/*
 * Command recording that a license key is in use. It carries the key, the application environment
 * it runs in and the caller's IP address. All three are required and get localized display names
 * and error messages.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.AddUsage;

internal class AddUsageRequest : BaseCommand
{
    public AddUsageRequest(string licenseKey, ApplicationEnvironment environment, string ip)
    {
        LicenseKey = licenseKey;
        Environment = environment;
        Ip = ip;
    }

    [Display(Name = nameof(LicensingResource.License_Key), ResourceType = typeof(LicensingResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string LicenseKey { get; }

    /// <summary>
    /// Environment is a value-type enum and always has a value, so Required accepts any member,
    /// including the default.
    /// </summary>
    [Display(Name = nameof(LicensingResource.License_Usage_Environment), ResourceType = typeof(LicensingResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public ApplicationEnvironment Environment { get; }

    /// <summary>
    /// The address is stored as given, and usage searches later match their term against it.
    /// </summary>
    [Display(Name = nameof(LicensingResource.License_Usage_Ip), ResourceType = typeof(LicensingResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string Ip { get; }
}
