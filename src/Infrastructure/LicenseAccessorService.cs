/*
 * Resolves a subscription identifier to the identifier of its license by asking the license
 * repository.
 */
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Licensing.Domain;

namespace SeldeLia.DevKit.Licensing.Infrastructure;
internal class LicenseAccessorService : ILicenseAccessorService
{
    private readonly ILicenseRepository _licenseRepository;

    public LicenseAccessorService(ILicenseRepository licenseRepository)
    {
        _licenseRepository = licenseRepository;
    }

    public async Task<string> GetLicenseIdBySubscriptionId(string subscriptionId)
    {
        var license = await _licenseRepository.GetBySubscriptionId(subscriptionId);

        // A subscription with no matching license yields string.Empty instead of null.
        return license == null ? string.Empty : license.Id;
    }
}
