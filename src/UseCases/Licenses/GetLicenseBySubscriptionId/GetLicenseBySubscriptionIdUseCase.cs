/*
 * Answers a license query keyed by subscription id, with the same steps as the by-id handler:
 * load, access check, map, add signed content, then add plan names. Only the lookup and the
 * not-found error differ. The two private helpers repeat the by-id versions, so the two handlers
 * stay consistent only if changes to signing or plan enrichment are made in both.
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

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.GetLicenseBySubscriptionId;

internal class GetLicenseBySubscriptionIdUseCase : BaseQueryHandler, IRequestHandler<GetLicenseBySubscriptionIdRequest, GetLicenseDto>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly ICurrentUser _currentUser;
    private readonly IPlanAccessorService _planAccessorService;

    public GetLicenseBySubscriptionIdUseCase(IMapper mapper,
        ILicenseRepository licenseRepository,
        ICurrentUser currentUser,
        ILogger<GetLicenseBySubscriptionIdUseCase> logger,
        IPlanAccessorService planAccessorService) : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _currentUser = currentUser;
        _planAccessorService = planAccessorService;
    }

    public async Task<GetLicenseDto> Handle(GetLicenseBySubscriptionIdRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetBySubscriptionId(request.SubscriptionId);

        // The not-found error carries the subscription id that was searched for.
        if (license is null) { throw LicensingExceptions.LicenseNotFound(request.SubscriptionId); }

        // Access is judged by the license's owner, not by the subscription id, and is checked
        // before anything is mapped or signed.
        EnsureUserHasAccess(license.UserId, _currentUser, nameof(License) + "s");

        var licenseDto = _mapper.Map<GetLicenseDto>(license);

        licenseDto.Content = await GetSignedContent(license);

        await GetPlanInfo(licenseDto);

        return licenseDto;
    }

    private async Task<string> GetSignedContent(License license)
    {
        var planSystemName = await _planAccessorService.GetPlanSystemNameById(license.PlanId);

        // A blank plan system name stops the query with a logged error and a generic CoreResource
        // message, rather than signing with a blank name.
        if (planSystemName.IsNullOrEmptyOrWhiteSpace())
        {
            _logger.LogError("Plan {PlanId} was not found!", license.PlanId);

            throw new ApplicationException("Unknown_Exception_Error", typeof(CoreResource));
        }

        return license.GetSignedContent(planSystemName);
    }

    private async Task GetPlanInfo(GetLicenseDto licenseDto)
    {
        var planResult = await _planAccessorService.GetPlanById(licenseDto.PlanId, new QueryOptions(ignoreAccess: true));

        // A failed plan lookup is not an error here; the mapped plan fields are simply left
        // unchanged.
        if (planResult.IsSuccess)
        {
            licenseDto.PlanDisplayName = planResult.Value.DisplayName;
            licenseDto.PlanSystemName = planResult.Value.SystemName;
        }
    }
}
