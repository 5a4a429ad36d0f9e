/*
 * Checks the storage rules behind licences through the shared fixture: a subscription id can back
 * only one licence, and repository updates are refused when the caller's version is stale.
 */
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Services;
using ApplicationException = SeldeLia.DevKit.Application.Exceptions.ApplicationException;

namespace SeldeLia.DevKit.Licensing.Tests;

[Collection(nameof(LicensingCollection))]
public class StorageTests(LicensingFixture fixture)
{
    [Fact]
    public async Task ASecondLicenceForTheSameSubscription_IsRefused()
    {
        await using var scope = fixture.Scope("user-storage");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var input = LicensingFixture.NewLicense("user-storage");
        var firstId = await fixture.CreateLicense(scope.ServiceProvider, input);

        // Reusing the same DTO repeats its subscription id; the caller sees only the generic
        // error, and the first licence stays the one found by that subscription.
        var second = await licenses.CreateLicense(input);

        Assert.False(second.IsSuccess);
        Assert.Equal(["An unknown error occurred. Please try again later."], second.Errors);
        Assert.Equal(firstId, (await licenses.GetLicenseBySubscriptionId(input.SubscriptionId)).Value.Id);
    }

    [Fact]
    public async Task AnUpdateWithAStaleVersion_IsRefusedAndLeavesTheStoredLicence()
    {
        await using var scope = fixture.Scope("user-storage");
        var repository = scope.ServiceProvider.GetRequiredService<ILicenseRepository>();
        var id = await fixture.CreateLicense(scope.ServiceProvider, LicensingFixture.NewLicense("user-storage"));
        // Two separate reads give two copies at the same version, so the second becomes stale as
        // soon as the first is saved.
        var first = await repository.GetByIdAsync(id);
        var stale = await repository.GetByIdAsync(id);
        var key = first.Key;

        first.Renew(BillingCycle.Annual);
        // After this save the stored version is 1 (checked below), while stale still carries the
        // version it was read with.
        await repository.ConcurrencySafeUpdateAsync(first, first.Version);
        stale.RegenerateKey();
        var refused = await Assert.ThrowsAsync<ApplicationException>(() => repository.ConcurrencySafeUpdateAsync(stale, stale.Version));

        Assert.Contains("changed by someone else", refused.Message);
        var stored = await repository.GetByIdAsync(id);
        Assert.Equal(key, stored.Key);
        // The stored expiry is the renewed one from the successful save, compared to within a
        // millisecond because MongoDB keeps dates at millisecond precision.
        Assert.Equal(first.ExpireDateTime.DateTime, stored.ExpireDateTime.DateTime, TimeSpan.FromMilliseconds(1));
        Assert.Equal(1, stored.Version);
    }
}
