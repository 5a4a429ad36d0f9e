/*
 * Lists one user's licenses by running the access check, loading them by user id, mapping them to
 * DTOs and adding plan names to each. Unlike the single-license handlers, it adds no signed
 * content, so the returned DTOs carry whatever Content the mapper gives them.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.GetUserLicenses;

internal class GetUserLicensesUseCase : BaseQueryHandler, IRequestHandler<GetUserLicensesRequest, IEnumerable<GetLicenseDto>>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly ICurrentUser _currentUser;
    private readonly IPlanAccessorService _planAccessorService;

    public GetUserLicensesUseCase(IMapper mapper,
        ILicenseRepository licenseRepository,
        ILogger<GetUserLicensesUseCase> logger,
        ICurrentUser currentUser,
        IPlanAccessorService planAccessorService)
        : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _currentUser = currentUser;
        _planAccessorService = planAccessorService;
    }

    public async Task<IEnumerable<GetLicenseDto>> Handle(GetUserLicensesRequest request, CancellationToken cancellationToken)
    {
        // The check uses the requested user id and runs before any data is read, since there is no
        // loaded license yet to take an owner from.
        EnsureUserHasAccess(request.UserId, _currentUser, nameof(License) + "s");

        var licenses = await _licenseRepository.GetListByUserIdAsync(request.UserId);

        var licensesDto = _mapper.Map<IEnumerable<GetLicenseDto>>(licenses);

        // Each license causes one GetPlanById call, awaited one after another, so three licenses
        // mean three sequential plan lookups; a failed lookup leaves that DTO's plan fields as
        // mapped.
        foreach (var licenseDto in licensesDto)
        {
            await GetPlanInfo(licenseDto);
        }

        return licensesDto;
    }

    private async Task GetPlanInfo(GetLicenseDto licenseDto)
    {
        var planResult = await _planAccessorService.GetPlanById(licenseDto.PlanId, new QueryOptions(ignoreAccess: true));

        if (planResult.IsSuccess)
        {
            licenseDto.PlanDisplayName = planResult.Value.DisplayName;
            licenseDto.PlanSystemName = planResult.Value.SystemName;
        }
    }
}
