/*
 * Answers a license search in three steps. The repository returns one page of licenses, and
 * separately the count under the same filters without paging or sorting. The page is then mapped
 * to DTOs, and each DTO gets its plan's display and system name.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Contracts.Services;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.SearchLicenses;

internal class SearchLicensesUseCase : BaseQueryHandler, IRequestHandler<SearchLicensesRequest, SearchOutputDto<GetLicenseDto>>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly IPlanAccessorService _planAccessorService;
    
    public SearchLicensesUseCase(ILicenseRepository licenseRepository, IMapper mapper, ILogger<SearchLicensesUseCase> logger, IPlanAccessorService planAccessorService) : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _planAccessorService = planAccessorService;
    }

    public async Task<SearchOutputDto<GetLicenseDto>> Handle(SearchLicensesRequest request, CancellationToken cancellationToken)
    {
        var licenses = await _licenseRepository.SearchAsync(request.UserId, request.PlanId, request.Term, request.PageNumber, request.RecordsPerPage, request.SortOrder, request.FromDateTime, request.ToDateTime);

        // The count ignores page and sort, so TotalRecords is the size of the whole filtered
        // result, not of this page.
        var totalRecords = await _licenseRepository.CountAsync(request.UserId, request.PlanId, request.Term, request.FromDateTime, request.ToDateTime);

        var licensesDto = _mapper.Map<IEnumerable<GetLicenseDto>>(licenses);

        // Plan lookups run one at a time, awaited in turn, so a page of n licenses makes n
        // lookups.
        foreach (var licenseDto in licensesDto)
            await GetPlanInfo(licenseDto);
        
        return new SearchOutputDto<GetLicenseDto>
        {
            TotalRecords = totalRecords,
            Items = licensesDto
        };
    }

    private async Task GetPlanInfo(GetLicenseDto licenseDto)
    {
        // Query filters are ignored, so plans the default filters would hide still supply their
        // names. A failed lookup leaves both plan name fields as the mapper set them.
        var planResult = await _planAccessorService.GetPlanById(licenseDto.PlanId, new QueryOptions(ignoreQueryFilters: true));

        if (!planResult.IsSuccess)
            return;
        
        licenseDto.PlanDisplayName = planResult.Value.DisplayName;
        licenseDto.PlanSystemName = planResult.Value.SystemName;
    }
}
