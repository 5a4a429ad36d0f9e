/*
 * Adds user, plan id and plan system name filters to the base search input.
 */
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Licensing.Dtos;

public class SearchLicensesInputDto : SearchInputDto
{

	public string UserId { get;set; }

	public string PlanId { get; set; }

	public string PlanSystemName { get; set; }
}
