/*
 * Tests how licence usages are recorded and looked up through ILicenseService, IRequestDispatcher
 * and ILicenseAccessorService on the shared fixture. Usages are added by licence key, while
 * searches and licence reads go by licence id, so the private CreateLicense helper returns both.
 * The tests check the signed check-in info, the usage counter on the licence, the filters, sorting
 * and paging of SearchUsages, and the error messages for unknown keys, unknown ids and users
 * without access.
 */
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.ValueObjects;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Services;
using SeldeLia.DevKit.Licensing.UseCases.Usages.GetUsage;

namespace SeldeLia.DevKit.Licensing.Tests;

[Collection(nameof(LicensingCollection))]
public class UsageJobTests(LicensingFixture fixture)
{
    /// <summary>
    /// The create result carries only the id, so the key is read back through GetLicense.
    /// </summary>
    private async Task<(string Id, string Key)> CreateLicense(IServiceProvider services, string userId)
    {
        var id = await fixture.CreateLicense(services, LicensingFixture.NewLicense(userId));
        return (id, (await services.GetRequiredService<ILicenseService>().GetLicense(id)).Value.Key);
    }

    [Fact]
    public async Task AddUsageAndGetUsageCheckInfo_RecordsTheUsageAndSignsTheCheck()
    {
        await using var scope = fixture.Scope("user-usage");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var (id, key) = await CreateLicense(scope.ServiceProvider, "user-usage");

        var info = (await licenses.AddUsageAndGetUsageCheckInfo(key, ApplicationEnvironment.Production, "fe80::1")).Value;

        // The next check is expected exactly 14 days after the last one.
        Assert.Equal(info.LastUsageCheck.AddDays(14), info.NextUsageCheck);
        // The signed text is the usage id, last check and next check joined by pipes, with the
        // dates in their default string form.
        Assert.True(fixture.Verifies($"{info.UsageId}|{info.LastUsageCheck}|{info.NextUsageCheck}", info.Signature));
        // One accepted usage raises the licence's count from 0 to 1.
        Assert.Equal(1, (await licenses.GetLicense(id)).Value.UsagesCount);
        var usage = (await licenses.SearchUsages(new SearchUsagesInputDto { LicenseId = id, RecordsPerPage = 10, PageNumber = 1 })).Value.Items.Single();
        Assert.Equal(info.UsageId, usage.Id);
        // An unknown key gives the invalid-key message.
        Assert.Equal(["The license key is not valid."], (await licenses.AddUsageAndGetUsageCheckInfo("no-such-key", ApplicationEnvironment.Production, "fe80::1")).Errors);
    }

    [Fact]
    public async Task AddUsageAndGetUsageCheckInfo_RefusesAnExpiredLicence()
    {
        await using var scope = fixture.Scope("user-expired");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        // The licence is built with the domain factory and saved straight through the repository
        // rather than the service, so its expiry can be moved into the past before it is stored.
        var expired = License.CreateLicense(scope.ServiceProvider.GetRequiredService<IEncryptionService>(), "user-expired",
            "user-expired@example.com", LicenseMode.Production, "sub-" + Guid.NewGuid(), LicensingFixture.ProPlanId, BillingCycle.Monthly, "PRO", 2);
        // Reflection sets the expiry to one day ago.
        typeof(License).GetProperty(nameof(License.ExpireDateTime))!.SetValue(expired, Timestamp.Create(DateTime.UtcNow.AddDays(-1)));
        await scope.ServiceProvider.GetRequiredService<ILicenseRepository>().AddAsync(expired);

        var result = await licenses.AddUsageAndGetUsageCheckInfo(expired.Key, ApplicationEnvironment.Production, "fe80::1");

        Assert.Equal(["The license has expired."], result.Errors);
        var stored = (await licenses.GetLicense(expired.Id)).Value;
        // The refused usage leaves the count at 0, and the licence reads back as expired.
        Assert.Equal((0, true), (stored.UsagesCount, stored.IsExpired));
    }

    [Fact]
    public async Task SearchUsages_FiltersSortsPagesAndCounts()
    {
        await using var owner = fixture.Scope("user-usages");
        await using var stranger = fixture.Scope("user-stranger");
        var licenses = owner.ServiceProvider.GetRequiredService<ILicenseService>();
        var (id, key) = await CreateLicense(owner.ServiceProvider, "user-usages");
        // Each usage waits 20 ms first, so the creation times differ and ordering by time is
        // decidable.
        async Task<string> AddUsage(ApplicationEnvironment environment, string ip)
        {
            await Task.Delay(20);
            return (await licenses.AddUsageAndGetUsageCheckInfo(key, environment, ip)).Value.UsageId;
        }
        var first = await AddUsage(ApplicationEnvironment.Production, "fe80::a1");
        await Task.Delay(20);
        // between falls after the first usage and before the second, with at least 20 ms on each
        // side.
        var between = DateTime.UtcNow;
        // The upper-case letters in this IP are what the Term check below relies on.
        var second = await AddUsage(ApplicationEnvironment.Production, "FE80::B2");
        var third = await AddUsage(ApplicationEnvironment.Staging, "fe80::c3");

        async Task AssertFound(Action<SearchUsagesInputDto> set, long total, params string[] ids)
        {
            var input = new SearchUsagesInputDto { LicenseId = id, RecordsPerPage = 10, PageNumber = 1 };
            set(input);
            var output = (await licenses.SearchUsages(input)).Value;
            Assert.Equal(total, output.TotalRecords);
            Assert.Equal(ids, output.Items.Select(u => u.Id));
        }

        // The environment filter keeps the two Production usages, in the default ascending order.
        await AssertFound(i => i.Environment = ApplicationEnvironment.Production, 2, first, second);
        // Term fe80 matches the two lower-case IPs but not FE80::B2, so this term match is
        // case-sensitive, unlike the email term in licence search.
        await AssertFound(i => i.Term = "fe80", 2, first, third);
        await AssertFound(i => i.FromDateTime = between, 2, second, third);
        await AssertFound(i => i.ToDateTime = between, 1, first);
        // Descending order on a page of two gives the two newest usages, while TotalRecords still
        // counts all three.
        await AssertFound(i => (i.RecordsPerPage, i.SortOrder) = (2, SortOrder.Descending), 3, third, second);
        // Page 2 of two per page holds only the third usage.
        await AssertFound(i => (i.RecordsPerPage, i.PageNumber) = (2, 2), 3, third);

        // An unknown licence id and a user without access to an existing licence give different
        // messages.
        var unknown = await licenses.SearchUsages(new SearchUsagesInputDto { LicenseId = "no-such-licence", RecordsPerPage = 10, PageNumber = 1 });
        var refused = await stranger.ServiceProvider.GetRequiredService<ILicenseService>()
            .SearchUsages(new SearchUsagesInputDto { LicenseId = id, RecordsPerPage = 10, PageNumber = 1 });
        Assert.Equal(["The license id is not valid."], unknown.Errors);
        Assert.Equal(["You have no access to these Licenses."], refused.Errors);
    }

    [Fact]
    public async Task GetUsage_GivesTheUsageOfTheKey()
    {
        await using var scope = fixture.Scope("user-get-usage");
        var (_, key) = await CreateLicense(scope.ServiceProvider, "user-get-usage");
        var usageId = (await scope.ServiceProvider.GetRequiredService<ILicenseService>()
            .AddUsageAndGetUsageCheckInfo(key, ApplicationEnvironment.Sandbox, "fe80::5")).Value.UsageId;
        var dispatcher = scope.ServiceProvider.GetRequiredService<IRequestDispatcher>();

        // GetUsage is sent through the dispatcher with both the licence key and the usage id; a
        // usage id that matches nothing gives the invalid usage id message.
        var usage = (await dispatcher.SendQuery(new GetUsageRequest(key, usageId))).Value;
        var unknown = await dispatcher.SendQuery(new GetUsageRequest(key, "no-such-usage"));

        Assert.Equal((usageId, ApplicationEnvironment.Sandbox, "fe80::5"), (usage.Id, usage.Environment, usage.Ip));
        Assert.Equal(["The license usage id is not valid."], unknown.Errors);
    }

    [Fact]
    public async Task GetLicenseIdBySubscriptionId_GivesTheIdOrAnEmptyString()
    {
        await using var scope = fixture.Scope("user-accessor");
        var input = LicensingFixture.NewLicense("user-accessor");
        var id = await fixture.CreateLicense(scope.ServiceProvider, input);
        var accessor = scope.ServiceProvider.GetRequiredService<ILicenseAccessorService>();

        Assert.Equal(id, await accessor.GetLicenseIdBySubscriptionId(input.SubscriptionId));
        // A subscription with no licence gives an empty string rather than an error result.
        Assert.Equal("", await accessor.GetLicenseIdBySubscriptionId("sub-none"));
    }
}
