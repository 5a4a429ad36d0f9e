/*
 * Handles the create-license command by building a License from the request, storing it through
 * the repository, publishing the license's domain events and returning a localized confirmation
 * with the license's id. Each step is awaited before the next begins.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.CreateLicense;
internal class CreateLicenseUseCase : BaseCommandHandler, IRequestHandler<CreateLicenseRequest, CommandResult>
{
    private readonly ILicenseRepository _licenseRepository;
    private readonly IEncryptionService _encryptionService;
    private readonly IStringLocalizer<LicensingResource> _licensingLocalizer;

    public CreateLicenseUseCase(ILicenseRepository licenseRepository,
        IRequestDispatcher requestDispatcher,
        IEncryptionService encryptionService,
        IStringLocalizer<LicensingResource> licensingLocalizer,
        ILogger<CreateLicenseUseCase> logger) : base(requestDispatcher, logger)
    {
        _licenseRepository = licenseRepository;
        _encryptionService = encryptionService;
        _licensingLocalizer = licensingLocalizer;
    }

    public async Task<CommandResult> Handle(CreateLicenseRequest request, CancellationToken cancellationToken)
    {
        // License.CreateLicense takes its values in a different order from the request (UserId,
        // Email, Mode, SubscriptionId, PlanId, BillingCycle, PlanSystemName, Level), and several
        // of them are strings, so match them by name when editing.
        var license = License.CreateLicense(_encryptionService, 
            request.UserId,
            request.Email,
            request.Mode,
            request.SubscriptionId,
            request.PlanId,
            request.BillingCycle,
            request.PlanSystemName,
            request.Level);

        await _licenseRepository.AddAsync(license);

        // Events are published only after AddAsync completes; if storing throws, this line is not
        // reached and no events go out.
        await PublishDomainEventsAsync(license.GetDomainEvents());

        return CommandResult.Create(_licensingLocalizer[LicensingResource.License_Created], license.Id);
    }
}
