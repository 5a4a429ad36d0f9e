/*
 * Returns one usage of a license as a DTO after three steps in order. The key must match a
 * license, the current user is checked against that license's owner, and the usage id must be
 * among the license's usages.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Exceptions;
using SeldeLia.DevKit.Licensing.Resources;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.GetUsage;

internal class GetUsageUseCase : BaseQueryHandler, IRequestHandler<GetUsageRequest, GetUsageDto>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly ICurrentUser _currentUser;

    public GetUsageUseCase(IMapper mapper, ILicenseRepository licenseRepository, ICurrentUser currentUser, ILogger<GetUsageUseCase> logger) : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _currentUser = currentUser;
    }

    public async Task<GetUsageDto> Handle(GetUsageRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetByKeyAsync(request.LicenseKey);

        if (license is null)
            throw LicensingExceptions.LicenseKeyIsInvalid();
        
        // This runs after the license is found and before the usage is looked up, and it passes
        // the owner's user id.
        EnsureUserHasAccess(license.UserId, _currentUser, "Licenses");
        
        // Ids are compared with string equality, which is exact and case-sensitive, and the first
        // match wins.
        var usage = license.Usages.FirstOrDefault(lu => lu.Id == request.UsageId);
        
        if (usage is null)
            throw LicensingExceptions.LicenseUsageIdIsInvalid();
        
        return _mapper.Map<GetUsageDto>(usage);
    }
}
