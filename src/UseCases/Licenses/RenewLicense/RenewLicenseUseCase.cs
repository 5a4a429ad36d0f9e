/*
 * Handles a renewal: it loads the license by subscription id, renews it for the requested billing
 * cycle, saves it against the version that was read and then publishes the license's domain
 * events.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Exceptions;
using SeldeLia.DevKit.Licensing.Resources;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.RenewLicense;

internal class RenewLicenseUseCase : BaseCommandHandler, IRequestHandler<RenewLicenseRequest, CommandResult>
{
    private readonly ILicenseRepository _licenseRepository;

    public RenewLicenseUseCase(ILicenseRepository licenseRepository, IRequestDispatcher requestDispatcher, ILogger<RenewLicenseUseCase> logger) : base(requestDispatcher, logger)
    {
        _licenseRepository = licenseRepository;
    }

    public async Task<CommandResult> Handle(RenewLicenseRequest request, CancellationToken cancellationToken)
    {
        var license = await _licenseRepository.GetBySubscriptionId(request.SubscriptionId);

        // If no license matches the subscription, the command ends with this exception and nothing
        // is saved or published.
        if (license is null)
            throw LicensingExceptions.LicenseIdIsInvalid();
        
        // The version is read before Renew, so the update is matched against the state loaded
        // here.
        var version = license.Version;

        license.Renew(request.BillingCycle);

        await _licenseRepository.ConcurrencySafeUpdateAsync(license, version);

        // This runs only after the update completes, so no events are published when saving
        // throws.
        await PublishDomainEventsAsync(license.GetDomainEvents());

        return CommandResult.Create("", license.Id);
    }
}
