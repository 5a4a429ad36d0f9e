/*
 * Handles regenerating a license key by loading the license, checking the current user's access,
 * asking the license to regenerate its key, saving it with a version check and publishing the
 * resulting domain events. The repository update and event publishing run only after RegenerateKey
 * has run on the loaded entity.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Licensing.Exceptions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Licensing.UseCases.Licenses.RegenerateLicenseKey
{
    internal class RegenerateLicenseKeyUseCase : BaseCommandHandler, IRequestHandler<RegenerateLicenseKeyRequest, CommandResult>
    {
        private readonly ILicenseRepository _licenseRepository;
        private readonly ICurrentUser _currentUser;
        private readonly IStringLocalizer<LicensingResource> _licensingLocalizer;

        public RegenerateLicenseKeyUseCase(ILicenseRepository licenseRepository,
            IRequestDispatcher requestDispatcher,
            ICurrentUser currentUser,
            IStringLocalizer<LicensingResource> licensingLocalizer,
            ILogger<RegenerateLicenseKeyUseCase> logger) : base(requestDispatcher, logger)
        {
            _licenseRepository = licenseRepository;
            _currentUser = currentUser;
            _licensingLocalizer = licensingLocalizer;
        }

        public async Task<CommandResult> Handle(RegenerateLicenseKeyRequest request, CancellationToken cancellationToken)
        {
            var license = await _licenseRepository.GetByIdAsync(request.Id);

            // An unknown id fails with the same invalid-id error that the get-license query uses.
            if (license is null) { throw LicensingExceptions.LicenseIdIsInvalid(); }

            EnsureUserHasAccess(license.UserId, _currentUser, nameof(License) + "s");
            
            // This is read before RegenerateKey, so the value given to ConcurrencySafeUpdateAsync
            // is the version the license had when it was loaded, whatever RegenerateKey does to
            // it.
            var version = license.Version;
            
            license.RegenerateKey();

            await _licenseRepository.ConcurrencySafeUpdateAsync(license, version);

            // Events go out only after the versioned update has completed without throwing.
            await PublishDomainEventsAsync(license.GetDomainEvents());

            return CommandResult.Create(_licensingLocalizer[LicensingResource.License_Key_Regenerated], license.Id);
        }
    }
}
