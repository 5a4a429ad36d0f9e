/*
 * Read model for one recorded usage of a license, mapped from Usage by name; display names for the
 * license id, environment and IP come from the licensing resources.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Resources;

using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.Dtos;

public class GetUsageDto : GetEntityDto
{
	[Display(Name = "License_Id", ResourceType = typeof(LicensingResource))]
	public string LicenseId { get; set; }

	[Display(Name = "License_Usage_Environment", ResourceType = typeof(LicensingResource))]
	public ApplicationEnvironment Environment { get; set; }

	[Display(Name = "License_Usage_Ip", ResourceType = typeof(LicensingResource))]
	public string Ip { get; set; }
}
