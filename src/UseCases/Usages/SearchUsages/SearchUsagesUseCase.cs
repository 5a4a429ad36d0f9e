/*
 * Searches a license's usages in memory. The license is loaded by id and access-checked. Its usage
 * list is filtered once for the page, which is sorted and sliced, and once more for the total
 * count. GetUsagesList holds the shared filter, so the page and the count agree on which usages
 * match.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Exceptions;
using SeldeLia.DevKit.Licensing.Resources;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.SearchUsages;

internal class SearchUsagesUseCase : BaseQueryHandler, IRequestHandler<SearchUsagesRequest, SearchOutputDto<GetUsageDto>>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly ICurrentUser _currentUser;
    
    public SearchUsagesUseCase(IMapper mapper, ILicenseRepository licenseRepository, ICurrentUser currentUser, ILogger<SearchUsagesUseCase> logger) : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _currentUser = currentUser;
    }

    public async Task<SearchOutputDto<GetUsageDto>> Handle(SearchUsagesRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetByIdAsync(request.LicenseId);
        if (license is null)
            throw LicensingExceptions.LicenseIdIsInvalid();
        
        // This runs only after the license is found, so an unknown id ends with the invalid-id
        // exception before any access check.
        EnsureUserHasAccess(license.UserId, _currentUser, "Licenses");
        
        var usages = SearchUsages(license.Usages, request.Environment, request.Term, request.PageNumber, request.RecordsPerPage, request.SortOrder, request.FromDateTime, request.ToDateTime);
        
        var totalUsages = GetTotalUsagesRecords(license.Usages, request.Environment, request.Term, request.FromDateTime, request.ToDateTime);
        
        var usagesDto = _mapper.Map<IEnumerable<GetUsageDto>>(usages);
        
        return new SearchOutputDto<GetUsageDto>
        {
            TotalRecords = totalUsages,
            Items = usagesDto
        };
    }

    /// <summary>
    /// Counts every usage passing the filters, ignoring paging. With 25 matches and 10 per page,
    /// TotalRecords is 25 while page 3 holds 5.
    /// </summary>
    private long GetTotalUsagesRecords(List<Usage> usages, ApplicationEnvironment? environment, string? term, DateTime? fromDateTime, DateTime? toDateTime)
    {
        return GetUsagesList(usages, environment, term, fromDateTime, toDateTime).LongCount();
    }

    private List<Usage> SearchUsages(List<Usage> usages, ApplicationEnvironment? environment, string? term, int pageNumber, int recordsPerPage, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime)
    {
        usages = GetUsagesList(usages, environment, term, fromDateTime, toDateTime);

        // Any sort order other than Descending gives ascending order by creation time.
        usages = sortOrder == SortOrder.Descending ? 
            usages.OrderByDescending(u => u.CreationTime.DateTime).ToList() : 
            usages.OrderBy(u => u.CreationTime.DateTime).ToList();

        // Pages start at 1: page 3 at 10 per page skips 20 and takes usages 21 to 30. A page
        // number below 1 gives a negative skip, which Skip treats as zero.
        var skip = recordsPerPage * (pageNumber - 1);
        
        usages = usages
            .Skip(skip)
            .Take(recordsPerPage)
            .ToList();

        return usages;
    }

    private List<Usage> GetUsagesList(List<Usage> usages, ApplicationEnvironment? environment, string? term, DateTime? fromDateTime, DateTime? toDateTime)
    {
        // Wrapping the loaded list as a queryable makes each Where run over the usages in memory.
        var usagesQueryable = usages.AsQueryable();

        if (environment.HasValue)
            usagesQueryable = usagesQueryable.Where(u => u.Environment == environment.Value);
        
        if (!term.IsNullOrEmptyOrWhiteSpace())
            usagesQueryable = usagesQueryable.Where(u => u.Ip.Contains(term));
        
        // The bounds are inclusive. ToUniversalTime converts Local and Unspecified values from
        // local time and leaves Utc values unchanged.
        if (fromDateTime.HasValue)
            usagesQueryable = usagesQueryable.Where(u => u.CreationTime.DateTime >= fromDateTime.Value.ToUniversalTime());
        
        if (toDateTime.HasValue)
            usagesQueryable = usagesQueryable.Where(u => u.CreationTime.DateTime <= toDateTime.Value.ToUniversalTime());

        return usagesQueryable.ToList();
    }
}
