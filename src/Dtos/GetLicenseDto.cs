/*
 * Read model for a license, filled by the AutoMapper profile from License; the computed flags and
 * the usage count are copied as values at mapping time rather than derived when read.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Resources;

using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.Dtos;

public class GetLicenseDto : GetEntityDto
{
	public GetLicenseDto()
	{
		// Starts with an empty TimestampDto so ExpireDateTime is not null on a freshly constructed
		// instance.
		ExpireDateTime = new TimestampDto();
	}

	public string Key { get; set; }

	[Display(Name = "License_UserId", ResourceType = typeof(LicensingResource))]
	public string UserId { get; set; }

	[Display(Name = "License_Email", ResourceType = typeof(LicensingResource))]
	public string Email { get; set; }

	[Display(Name = "License_Level", ResourceType = typeof(LicensingResource))]
	public int Level { get; set; }

	[Display(Name = "License_Mode", ResourceType = typeof(LicensingResource))]
	public LicenseMode Mode { get; set; }

	[Display(Name = "License_Signature", ResourceType = typeof(LicensingResource))]
	public string Signature { get; set; }

	[Display(Name = "License_Content", ResourceType = typeof(LicensingResource))]
	public string Content { get; set; }

	[Display(Name = "License_ExpireDateTime", ResourceType = typeof(LicensingResource))]
	public TimestampDto ExpireDateTime { get; set; }

	public bool IsExpired { get; set; }

	/// <summary>
	/// Copied from License's fixed 30-day constant.
	/// </summary>
	public int ExpirationWarningThresholdDays { get; set; }

	public string SubscriptionId { get; set; }

	public string PlanId { get; set; }

	public string PlanSystemName { get; set; }

	public string PlanDisplayName { get; set; }

	public int UsagesCount { get; set; }

	public bool ExpirationIsUnlimited { get; set; }
}
