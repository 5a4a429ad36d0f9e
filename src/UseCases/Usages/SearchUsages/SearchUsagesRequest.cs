/*
 * Query for one page of a license's usages, filtered by an optional environment, IP term and
 * creation time range, and sorted by creation time. The options pass to the base query.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Resources;
using MediatR;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.SearchUsages;

internal class SearchUsagesRequest : BaseQuery<SearchOutputDto<GetUsageDto>>
{
    /// <summary>
    /// Values are stored as given; paging and range values are not checked here.
    /// </summary>
    public SearchUsagesRequest(string licenseId, ApplicationEnvironment? environment, string? term, int recordsPerPage,
        int pageNumber, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime,
        QueryOptions? options = null) : base(options)
    {
        LicenseId = licenseId;
        Environment = environment;
        Term = term;
        RecordsPerPage = recordsPerPage;
        PageNumber = pageNumber;
        SortOrder = sortOrder;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
    }

    public string LicenseId { get; }
    /// <summary>
    /// Null means no environment filter; a value keeps only the usages from that environment.
    /// </summary>
    public ApplicationEnvironment? Environment { get; }
    public SortOrder SortOrder { get; }
    public string? Term { get; }
    public int RecordsPerPage { get; }
    public int PageNumber { get; }
    /// <summary>
    /// Both bounds are inclusive and are converted to UTC when the search runs.
    /// </summary>
    public DateTime? FromDateTime { get; }
    public DateTime? ToDateTime { get; }
}
