/*
 * Command carrying the id of the license whose key is to be regenerated. The id is set only in the
 * constructor and is validated as required, with its display name and error message taken from
 * resources.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Licensing.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.RegenerateLicenseKey;

internal class RegenerateLicenseKeyRequest : BaseCommand
{
    public RegenerateLicenseKeyRequest(string id)
    {
        Id = id;
    }

    [Display(Name = nameof(LicensingResource.License_Id), ResourceType = typeof(LicensingResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string Id { get; }
}
