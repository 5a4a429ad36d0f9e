/*
 * Records a usage on the license found by key. The license creates the usage, is saved against the
 * version that was read and has its domain events published, and the new usage's id is returned.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Exceptions;
using SeldeLia.DevKit.Licensing.Resources;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Usages.AddUsage;

internal class AddUsageUseCase : BaseCommandHandler, IRequestHandler<AddUsageRequest, CommandResult>
{
    private readonly ILicenseRepository _licenseRepository;

    public AddUsageUseCase(ILicenseRepository licenseRepository, IRequestDispatcher requestDispatcher, ILogger<AddUsageUseCase> logger) : base(requestDispatcher, logger)
    {
        _licenseRepository = licenseRepository;
    }

    public async Task<CommandResult> Handle(AddUsageRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetByKeyAsync(request.LicenseKey);

        // An unknown key ends the command with this exception before anything changes.
        if (license is null)
            throw LicensingExceptions.LicenseKeyIsInvalid();

        // The version is read before AddUsage changes the license, so the update is matched
        // against the loaded state.
        var version = license.Version;

        var usage = license.AddUsage(request.Environment, request.Ip);

        await _licenseRepository.ConcurrencySafeUpdateAsync(license, version);

        await PublishDomainEventsAsync(license.GetDomainEvents());

        return CommandResult.Create("", usage.Id);
    }
}
