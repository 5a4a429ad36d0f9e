/*
 * Answers a single-license query by loading the license by id, checking that the current user may
 * see it, mapping it to GetLicenseDto, and then adding the signed content and the plan's names.
 * Both extra steps ask IPlanAccessorService about the license's PlanId, but they fail differently.
 * A missing plan system name aborts the whole query, while a failed plan lookup only leaves the
 * plan fields as mapped.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Exceptions;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Exceptions;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.GetLicense;

internal class GetLicenseUseCase : BaseQueryHandler, IRequestHandler<GetLicenseRequest, GetLicenseDto>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly ICurrentUser _currentUser;
    private readonly IPlanAccessorService _planAccessorService;  

    public GetLicenseUseCase(IMapper mapper,
        ILicenseRepository licenseRepository,
        ICurrentUser currentUser,
        ILogger<GetLicenseUseCase> logger,
        IPlanAccessorService planAccessorService) : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _currentUser = currentUser;
        _planAccessorService = planAccessorService;
    }


    public async Task<GetLicenseDto> Handle(GetLicenseRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetByIdAsync(request.Id);

        if (license is null) { throw LicensingExceptions.LicenseIdIsInvalid(); }

        // This check runs before mapping, signing or any plan lookup, so those steps are reached
        // only after it returns; the resource name passed is "Licenses".
        EnsureUserHasAccess(license.UserId, _currentUser, nameof(License) + "s");

        var licenseDto = _mapper.Map<GetLicenseDto>(license);

        licenseDto.Content = await GetSignedContent(license);

        await GetPlanInfo(licenseDto);

        return licenseDto;
    }

    private async Task<string> GetSignedContent(License license)
    {
        var planSystemName = await _planAccessorService.GetPlanSystemNameById(license.PlanId);

        // A null, empty or whitespace-only name is treated as a missing plan: the plan id is
        // logged, and the caller gets only the generic unknown-error message from CoreResource.
        if (planSystemName.IsNullOrEmptyOrWhiteSpace())
        {
            _logger.LogError("Plan {PlanId} was not found!", license.PlanId);

            throw new ApplicationException("Unknown_Exception_Error", typeof(CoreResource));
        }

        return license.GetSignedContent(planSystemName);
    }

    private async Task GetPlanInfo(GetLicenseDto licenseDto)
    {
        // The lookup is made with ignoreAccess set, and on failure the DTO keeps whatever
        // PlanDisplayName and PlanSystemName the mapper gave it.
        var planResult = await _planAccessorService.GetPlanById(licenseDto.PlanId, new QueryOptions(ignoreAccess: true));

        if (planResult.IsSuccess)
        {
            licenseDto.PlanDisplayName = planResult.Value.DisplayName;
            licenseDto.PlanSystemName = planResult.Value.SystemName;
        }
    }
}
