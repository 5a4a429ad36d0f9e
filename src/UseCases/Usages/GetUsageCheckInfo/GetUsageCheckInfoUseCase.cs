/*
 * Produces signed check-in timing for a usage. Once the key and usage id match, it stamps the
 * current UTC time as the last check and a fixed interval later as the next. It then signs those
 * values and returns them with the signature, saving nothing.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Exceptions;
using SeldeLia.DevKit.Licensing.Resources;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.GetUsageCheckInfo;

internal class GetUsageCheckInfoUseCase : BaseQueryHandler, IRequestHandler<GetUsageCheckInfoRequest, GetUsageCheckInfoDto>
{
    /// <summary>
    /// A check at 10:00 UTC on the 1st gives a next check at 10:00 UTC on the 15th.
    /// </summary>
    private const int NEXT_USAGE_CHECK_IN_DAYS = 14;

    private readonly ILicenseRepository _licenseRepository;
    private readonly IEncryptionService _encryptionService;

    public GetUsageCheckInfoUseCase(IMapper mapper, ILicenseRepository licenseRepository, IEncryptionService encryptionService, ILogger<GetUsageCheckInfoUseCase> logger) : base(mapper, logger)
    {
        _licenseRepository = licenseRepository;
        _encryptionService = encryptionService;
    }

    public async Task<GetUsageCheckInfoDto> Handle(GetUsageCheckInfoRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetByKeyAsync(request.LicenseKey);

        if (license is null)
            throw LicensingExceptions.LicenseKeyIsInvalid();

        var usage = license.Usages.FirstOrDefault(lu => lu.Id == request.UsageId);

        if (usage is null)
            throw LicensingExceptions.LicenseUsageIdIsInvalid();

        // The time is read once, so both timestamps come from one instant and differ by exactly
        // the interval.
        var now = DateTime.UtcNow;

        var licenseUsageCheckInfoDto = new GetUsageCheckInfoDto
        {
            UsageId = usage.Id,
            LastUsageCheck = now,
            NextUsageCheck = now.AddDays(NEXT_USAGE_CHECK_IN_DAYS),
        };

        // The signature is assigned last because it is computed from the other fields; changing
        // them afterwards makes it no longer match.
        licenseUsageCheckInfoDto.Signature = SignAndGetSignature(licenseUsageCheckInfoDto);

        return licenseUsageCheckInfoDto;
    }

    private string SignAndGetSignature(GetUsageCheckInfoDto licenseUsageCheckInfoDto)
    {
        // The message is the usage id, last check and next check joined by '|' in that order, with
        // the dates in the current culture's default text form. A verifier must rebuild the same
        // string.
        var messageToSign = $"{licenseUsageCheckInfoDto.UsageId}|{licenseUsageCheckInfoDto.LastUsageCheck}|{licenseUsageCheckInfoDto.NextUsageCheck}";

        return _encryptionService.Sign(messageToSign);
    }
}
