/*
 * Lists the environments a license usage can report, each with a fixed numeric value from 0 to 4.
 * Each value has a Display attribute whose name is a key in LicensingResource, so the label can be
 * looked up as localized text.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Licensing.Resources;

namespace SeldeLia.DevKit.Licensing.Domain;

public enum ApplicationEnvironment
{
    [Display(Name = "License_Usage_Environment_Development", ResourceType = typeof(LicensingResource))]
    Development = 0,

    [Display(Name = "License_Usage_Environment_Staging", ResourceType = typeof(LicensingResource))]
    Staging = 1,

    [Display(Name = "License_Usage_Environment_Production", ResourceType = typeof(LicensingResource))]
    Production = 2,

    [Display(Name = "License_Usage_Environment_Testing", ResourceType = typeof(LicensingResource))]
    Testing = 3,

    [Display(Name = "License_Usage_Environment_Sandbox", ResourceType = typeof(LicensingResource))]
    Sandbox = 4
}
