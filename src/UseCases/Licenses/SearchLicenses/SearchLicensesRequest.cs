/*
 * Query for one page of a user's licenses, filtered by an optional text term, a plan and a
 * creation time range, with a sort order. The options pass to the base query.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;
using MediatR;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.SearchLicenses;

internal class SearchLicensesRequest : BaseQuery<SearchOutputDto<GetLicenseDto>>
{
    /// <summary>
    /// Values are stored as given, and nothing is range-checked here. Page number and page size
    /// therefore reach the repository unchanged.
    /// </summary>
    public SearchLicensesRequest(string userId, string? term, string? planId, int recordsPerPage,
        int pageNumber, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime, QueryOptions? options = null) : base(options)
    {
        UserId = userId;
        Term = term;
        PlanId = planId;
        RecordsPerPage = recordsPerPage;
        PageNumber = pageNumber;
        SortOrder = sortOrder;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
    }

    public SortOrder SortOrder { get; }
    public string UserId { get; }
    public string? Term { get; }
    public string? PlanId { get; }
    public int RecordsPerPage { get; }
    public int PageNumber { get; }
    public DateTime? FromDateTime { get; }
    public DateTime? ToDateTime { get; }
}
