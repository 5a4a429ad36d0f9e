/*
 * Search filters for usages; Environment is nullable so it can be left unset.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Domain;

namespace SeldeLia.DevKit.Licensing.Dtos;

public class SearchUsagesInputDto : SearchInputDto
{
	public string LicenseId { get; set; }

	public ApplicationEnvironment? Environment { get; set; }
}
