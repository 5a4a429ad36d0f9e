/*
 * Exercises ILicenseService end to end against the container that the shared fixture builds. Each
 * test opens a scope signed in as some user id and creates licences through the fixture's
 * CreateLicense helper. It then reads those licences back or acts on them, and checks the returned
 * values, the exact error lists and the events recorded in fixture.PublishedEvents. All classes in
 * the collection share one database and one event queue. For that reason the tests tell their
 * records apart by user id, by the fresh subscription id each NewLicense call makes, or by a
 * Guid-suffixed user id, rather than by counting everything stored.
 */
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Services;

namespace SeldeLia.DevKit.Licensing.Tests;

[Collection(nameof(LicensingCollection))]
public class LicenseJobTests(LicensingFixture fixture)
{
    /// <summary>
    /// The denial text the tests expect when the signed-in user neither owns the licence nor holds
    /// the Licenses grant; tests compare whole error lists against it.
    /// </summary>
    private const string AccessDenied = "You have no access to these Licenses.";

    [Fact]
    public async Task CreateLicense_IssuesTheLicence()
    {
        await using var scope = fixture.Scope("user-create");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var annual = LicensingFixture.NewLicense("user-create", BillingCycle.Annual);

        // Creating an Annual and a Lifetime licence side by side lets the dated one-year expiry be
        // checked against the unlimited one.
        var id = await fixture.CreateLicense(scope.ServiceProvider, annual);
        var lifetimeId = await fixture.CreateLicense(scope.ServiceProvider, LicensingFixture.NewLicense("user-create", BillingCycle.Lifetime));

        var license = (await licenses.GetLicense(id)).Value;
        // The tuple puts every field check in one assertion; level 2 and the plan id come from
        // NewLicense, while 30 warning days and zero usages are what a new licence is expected to
        // start with.
        Assert.Equal((id, annual.Email, 2, LicenseMode.Production, annual.SubscriptionId, LicensingFixture.ProPlanId, 30, 0),
            (license.Id, license.Email, license.Level, license.Mode, license.SubscriptionId, license.PlanId,
                license.ExpirationWarningThresholdDays, license.UsagesCount));
        // The expiry is compared in UTC with a ten-second tolerance because it comes from the
        // service's clock at creation, a little before this line reads DateTime.UtcNow.
        Assert.Equal(DateTime.UtcNow.AddYears(1), license.ExpireDateTime.DateTime.ToUniversalTime(), TimeSpan.FromSeconds(10));
        Assert.False(license.ExpirationIsUnlimited);
        Assert.True((await licenses.GetLicense(lifetimeId)).Value.ExpirationIsUnlimited);
        // PublishedEvents holds events from every test in the collection, so the check looks for a
        // LicenseCreated with this id instead of counting events.
        Assert.Contains(fixture.PublishedEvents, e => e is LicenseCreated created && created.LicenseId == id);
    }

    [Fact]
    public async Task CreateLicense_RefusesABlankOrMalformedEmail()
    {
        await using var scope = fixture.Scope("user-create");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var blank = LicensingFixture.NewLicense("user-create");
        // A single space checks that whitespace counts as blank, giving the required-field message
        // rather than the format message.
        blank.Email = " ";
        var malformed = LicensingFixture.NewLicense("user-create");
        // Without an @ sign this address passes the required check and fails only the format
        // check.
        malformed.Email = "user-create.example.com";

        Assert.Equal(["The Email field is required."], (await licenses.CreateLicense(blank)).Errors);
        Assert.Equal(["The Email field is not valid."], (await licenses.CreateLicense(malformed)).Errors);
    }

    [Fact]
    public async Task RenewLicense_ExtendsTheStoredExpiryByTheCycle()
    {
        await using var scope = fixture.Scope("user-renew");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var input = LicensingFixture.NewLicense("user-renew");
        var id = await fixture.CreateLicense(scope.ServiceProvider, input);
        // Reading back the stored expiry makes the later expectation exact: renewal must add one
        // year to this value, not to the current time.
        var expiry = (await licenses.GetLicense(id)).Value.ExpireDateTime.DateTime.ToUniversalTime();

        var renewed = await licenses.RenewLicense(new RenewLicenseDto { SubscriptionId = input.SubscriptionId, BillingCycle = BillingCycle.Annual });
        // An unknown subscription is reported with the invalid licence id message.
        var unknown = await licenses.RenewLicense(new RenewLicenseDto { SubscriptionId = "sub-unknown", BillingCycle = BillingCycle.Annual });

        Assert.Equal(id, renewed.Value.EntityId);
        Assert.Equal(expiry.AddYears(1), (await licenses.GetLicense(id)).Value.ExpireDateTime.DateTime.ToUniversalTime());
        // The event must carry the same new expiry that was stored.
        Assert.Contains(fixture.PublishedEvents, e => e is LicenseRenewed r && r.LicenseId == id && r.ExpireUtcDateTime == expiry.AddYears(1));
        Assert.Equal(["The license id is not valid."], unknown.Errors);
    }

    [Fact]
    public async Task RegenerateLicenseKey_ChangesTheKeyForTheOwnerOrAGrantedUserOnly()
    {
        // Three scopes on one container: the owner, a user holding the Licenses grant, and a user
        // with neither.
        await using var owner = fixture.Scope("user-regenerate");
        await using var admin = fixture.Scope("admin", "Licenses");
        await using var stranger = fixture.Scope("user-stranger");
        var id = await fixture.CreateLicense(owner.ServiceProvider, LicensingFixture.NewLicense("user-regenerate"));
        var licenses = owner.ServiceProvider.GetRequiredService<ILicenseService>();
        var before = (await licenses.GetLicense(id)).Value;

        Assert.True((await licenses.RegenerateLicenseKey(id)).IsSuccess);
        var after = (await licenses.GetLicense(id)).Value;
        Assert.NotEqual(before.Key, after.Key);
        // The test expects a new key but an unchanged signature after regeneration.
        Assert.Equal(before.Signature, after.Signature);

        // The admin user id is not the owner, so this succeeds through the Licenses grant.
        Assert.True((await admin.ServiceProvider.GetRequiredService<ILicenseService>().RegenerateLicenseKey(id)).IsSuccess);
        Assert.Equal([AccessDenied], (await stranger.ServiceProvider.GetRequiredService<ILicenseService>().RegenerateLicenseKey(id)).Errors);
        // An id that matches no licence gives the invalid-id message instead of the access
        // message.
        Assert.Equal(["The license id is not valid."], (await licenses.RegenerateLicenseKey("no-such-licence")).Errors);
    }

    [Fact]
    public async Task GetLicense_GivesTheSignedContentAndPlanNames()
    {
        await using var owner = fixture.Scope("user-get");
        await using var stranger = fixture.Scope("user-stranger");
        var id = await fixture.CreateLicense(owner.ServiceProvider, LicensingFixture.NewLicense("user-get"));

        var license = (await owner.ServiceProvider.GetRequiredService<ILicenseService>().GetLicense(id)).Value;

        // Content is expected to be this pipe-joined text plus one more pipe and the signature,
        // and the signature must verify against the fixture's RSA key over exactly this unsigned
        // part.
        var unsigned = $"user-get@example.com|PRO|2|{license.Key}|Production";
        Assert.Equal($"{unsigned}|{license.Signature}", license.Content);
        Assert.True(fixture.Verifies(unsigned, license.Signature));
        // Both names come from the fixture's catalogue entry for plan-pro.
        Assert.Equal(("Professional", "PRO"), (license.PlanDisplayName, license.PlanSystemName));
        // GetLicense returns the expiry as local time, which is why the other tests convert it
        // with ToUniversalTime before comparing.
        Assert.Equal(DateTimeKind.Local, license.ExpireDateTime.DateTime.Kind);
        Assert.False(license.IsExpired);
        Assert.Equal([AccessDenied], (await stranger.ServiceProvider.GetRequiredService<ILicenseService>().GetLicense(id)).Errors);
    }

    [Fact]
    public async Task GetLicense_FailsWhenThePlanSystemNameIsUnknown()
    {
        await using var scope = fixture.Scope("user-get");
        var input = LicensingFixture.NewLicense("user-get");
        // plan-retired is missing from the fixture's catalogue: creation still succeeds, but
        // GetLicense cannot resolve the plan and returns the generic error.
        input.PlanId = "plan-retired";
        var id = await fixture.CreateLicense(scope.ServiceProvider, input);

        var result = await scope.ServiceProvider.GetRequiredService<ILicenseService>().GetLicense(id);

        Assert.Equal(["An unknown error occurred. Please try again later."], result.Errors);
    }

    [Fact]
    public async Task GetLicenseBySubscriptionId_FindsTheLicenceOrNamesTheSubscription()
    {
        await using var scope = fixture.Scope("user-by-subscription");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var input = LicensingFixture.NewLicense("user-by-subscription");
        var id = await fixture.CreateLicense(scope.ServiceProvider, input);

        var license = (await licenses.GetLicenseBySubscriptionId(input.SubscriptionId)).Value;
        var missing = await licenses.GetLicenseBySubscriptionId("sub-none");

        Assert.Equal(id, license.Id);
        // The lookup by subscription must build the same Content as the lookup by id.
        Assert.Equal((await licenses.GetLicense(id)).Value.Content, license.Content);
        // Unlike the lookups by id, a missing subscription is named in its message.
        Assert.Equal(["License 'sub-none' was not found."], missing.Errors);
    }

    [Fact]
    public async Task GetUserLicenses_ListsNewestFirstWithPlanNames()
    {
        await using var owner = fixture.Scope("user-list");
        await using var stranger = fixture.Scope("user-stranger");
        var older = await fixture.CreateLicense(owner.ServiceProvider, LicensingFixture.NewLicense("user-list"));
        // The delay separates the two creation times so that the newest-first order is decidable.
        await Task.Delay(20);
        var retired = LicensingFixture.NewLicense("user-list");
        retired.PlanId = "plan-retired";
        var newer = await fixture.CreateLicense(owner.ServiceProvider, retired);

        var licenses = (await owner.ServiceProvider.GetRequiredService<ILicenseService>().GetUserLicenses("user-list")).Value.ToList();

        Assert.Equal([newer, older], licenses.Select(l => l.Id));
        // The retired plan gives a null display name in the list, whereas GetLicense fails
        // outright for the same licence.
        Assert.Null(licenses[0].PlanDisplayName);
        Assert.Equal("Professional", licenses[1].PlanDisplayName);
        Assert.Equal([AccessDenied], (await stranger.ServiceProvider.GetRequiredService<ILicenseService>().GetUserLicenses("user-list")).Errors);
    }

    [Fact]
    public async Task SearchLicenses_FiltersPagesAndCounts()
    {
        await using var scope = fixture.Scope("admin", "Licenses");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        // A Guid-suffixed user id limits every search to the three licences this test creates,
        // however many the shared database holds.
        var userId = "user-search-" + Guid.NewGuid();
        var plain = LicensingFixture.NewLicense(userId);
        plain.Email = "abc@example.com";
        var dotted = LicensingFixture.NewLicense(userId);
        // The term a.c matches this address (A.C) but not abc, so the term is expected to match
        // literally, with no wildcard dot, and regardless of case.
        dotted.Email = "A.C@example.com";
        var otherPlan = LicensingFixture.NewLicense(userId);
        otherPlan.PlanId = "plan-other";
        var first = await fixture.CreateLicense(scope.ServiceProvider, plain);
        await Task.Delay(20);
        // between falls after the first creation and before the second, with delays on both sides
        // so that neither timestamp can equal it.
        var between = DateTime.UtcNow;
        await Task.Delay(20);
        var second = await fixture.CreateLicense(scope.ServiceProvider, dotted);
        await Task.Delay(20);
        var third = await fixture.CreateLicense(scope.ServiceProvider, otherPlan);

        // Each call starts from a first-page search of ten for this user, applies one change, then
        // checks the total match count and the ids on the returned page in order.
        async Task AssertFound(Action<SearchLicensesInputDto> set, long total, params string[] ids)
        {
            var input = new SearchLicensesInputDto { UserId = userId, RecordsPerPage = 10, PageNumber = 1 };
            set(input);
            var output = (await licenses.SearchLicenses(input)).Value;
            Assert.Equal(total, output.TotalRecords);
            Assert.Equal(ids, output.Items.Select(l => l.Id));
        }

        await AssertFound(i => i.Term = "a.c", 1, second);
        await AssertFound(i => i.PlanId = "plan-other", 1, third);
        // between splits the three licences: two created on or after it here, and one before it in
        // the next check.
        await AssertFound(i => i.FromDateTime = between, 2, second, third);
        await AssertFound(i => i.ToDateTime = between, 1, first);
        // With two per page, page 2 holds only the third licence, while TotalRecords still counts
        // all three.
        await AssertFound(i => (i.RecordsPerPage, i.PageNumber) = (2, 2), 3, third);
        // Descending order puts the newest first, so the first page of two is the third licence
        // and then the second.
        await AssertFound(i => (i.RecordsPerPage, i.SortOrder) = (2, SortOrder.Descending), 3, third, second);
    }
}
