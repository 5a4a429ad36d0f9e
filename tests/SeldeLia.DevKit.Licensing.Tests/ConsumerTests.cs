/*
 * Tests how the module handles the SubscriptionCreated and SubscriptionRenewed notifications. Each
 * test opens a scope from the LicensingFixture and publishes through MediatR's IPublisher. It then
 * reads licences back through ILicenseAccessorService and ILicenseService and checks the log
 * entries the fixture captured. The fixture's users, licences and log outlive a single test. For
 * that reason every test works on fresh subscription ids and filters the log by them.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Licensing.Services;

namespace SeldeLia.DevKit.Licensing.Tests;

/// <summary>
/// xUnit runs the classes of one collection one after another, never in parallel; the fixture
/// arrives through the constructor.
/// </summary>
[Collection(nameof(LicensingCollection))]
public class ConsumerTests(LicensingFixture fixture)
{
    /// <summary>
    /// Logger categories that LogsOf matches exactly. If a consumer logs under any other category,
    /// the Error assertions below find no entries and fail.
    /// </summary>
    private const string CreateCategory = "SeldeLia.DevKit.Licensing.Consumers.CreateLicense";
    private const string RenewCategory = "SeldeLia.DevKit.Licensing.Consumers.RenewLicense";

    /// <summary>
    /// A Guid per call keeps ids unique, so lookups and log filters never pick up another test's
    /// licence or entries.
    /// </summary>
    private static string NewSubscription() => "sub-" + Guid.NewGuid();

    /// <summary>
    /// An entry counts only if its message contains the id, so these tests expect the consumers to
    /// log the subscription id.
    /// </summary>
    private IEnumerable<LogLevel> LogsOf(string category, string subscriptionId) =>
        fixture.Logs.Entries.Where(e => e.Category == category && e.Message.Contains(subscriptionId)).Select(e => e.Level);

    /// <summary>
    /// Adds the user first because an unknown user gets no licence. The licence id is read right
    /// after Publish, which relies on the handler having finished when Publish's task completes.
    /// </summary>
    private async Task<string> Subscribe(IServiceProvider services, string subscriptionId, string userId, BillingCycle billingCycle)
    {
        fixture.Users.Add(new GetUserDto { Id = userId, Email = $"stored-{userId}@example.com" });
        await services.GetRequiredService<IPublisher>().Publish(new SubscriptionCreated(subscriptionId, LicensingFixture.ProPlanId, userId, billingCycle));
        return await services.GetRequiredService<ILicenseAccessorService>().GetLicenseIdBySubscriptionId(subscriptionId);
    }

    [Fact]
    public async Task SubscriptionCreated_IssuesALicence()
    {
        await using var scope = fixture.Scope("subscriber");
        var subscriptionId = NewSubscription();

        await Subscribe(scope.ServiceProvider, subscriptionId, "subscriber", BillingCycle.Annual);

        var license = (await scope.ServiceProvider.GetRequiredService<ILicenseService>().GetLicenseBySubscriptionId(subscriptionId)).Value;
        // The expected level and the "|PRO|2|" fragment must match the plan the fixture holds
        // under ProPlanId.
        Assert.Equal(("stored-subscriber@example.com", "subscriber", LicensingFixture.ProPlanId, 2, LicenseMode.Production),
            (license.Email, license.UserId, license.PlanId, license.Level, license.Mode));
        Assert.Contains("|PRO|2|", license.Content);
        // Annual means one year from creation, within 10 seconds; ToUniversalTime lets the
        // comparison hold whether the value comes back as UTC or local.
        Assert.Equal(DateTime.UtcNow.AddYears(1), license.ExpireDateTime.DateTime.ToUniversalTime(), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SubscriptionCreated_SkipsOtherPlansAndLogsUnknownPlansAndUsers()
    {
        await using var scope = fixture.Scope("subscriber");
        var publisher = scope.ServiceProvider.GetRequiredService<IPublisher>();
        var accessor = scope.ServiceProvider.GetRequiredService<ILicenseAccessorService>();
        // One subscription per case: the hosting plan, a plan id with no plan, and a user id with
        // no user.
        var (hosting, unknownPlan, unknownUser) = (NewSubscription(), NewSubscription(), NewSubscription());
        fixture.Users.Add(new GetUserDto { Id = "subscriber", Email = "stored-subscriber@example.com" });

        await publisher.Publish(new SubscriptionCreated(hosting, LicensingFixture.HostingPlanId, "subscriber", BillingCycle.Monthly));
        await publisher.Publish(new SubscriptionCreated(unknownPlan, "plan-none", "subscriber", BillingCycle.Monthly));
        await publisher.Publish(new SubscriptionCreated(unknownUser, LicensingFixture.ProPlanId, "user-none", BillingCycle.Monthly));

        foreach (var subscriptionId in new[] { hosting, unknownPlan, unknownUser })
            Assert.Equal("", await accessor.GetLicenseIdBySubscriptionId(subscriptionId));
        // Skipping the hosting plan writes no log entry, while a missing plan or user is logged
        // once each at Error level.
        Assert.Empty(LogsOf(CreateCategory, hosting));
        Assert.Equal([LogLevel.Error], LogsOf(CreateCategory, unknownPlan));
        Assert.Equal([LogLevel.Error], LogsOf(CreateCategory, unknownUser));
    }

    [Fact]
    public async Task SubscriptionRenewed_ExtendsTheLicence()
    {
        await using var scope = fixture.Scope("renewer");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var subscriptionId = NewSubscription();
        var id = await Subscribe(scope.ServiceProvider, subscriptionId, "renewer", BillingCycle.Monthly);
        var expiry = (await licenses.GetLicense(id)).Value.ExpireDateTime.DateTime;

        await scope.ServiceProvider.GetRequiredService<IPublisher>()
            .Publish(new SubscriptionRenewed(subscriptionId, LicensingFixture.ProPlanId, "renewer", BillingCycle.Monthly));

        // Renewal extends the stored expiry, not the current time, so the check is exact: an
        // expiry of 10 June 12:00 becomes 10 July 12:00.
        Assert.Equal(expiry.AddMonths(1), (await licenses.GetLicense(id)).Value.ExpireDateTime.DateTime);
    }

    [Fact]
    public async Task SubscriptionRenewed_LogsUnknownPlansAndUsersAndChangesNothing()
    {
        await using var scope = fixture.Scope("renewer");
        var licenses = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var publisher = scope.ServiceProvider.GetRequiredService<IPublisher>();
        var subscriptionId = NewSubscription();
        var id = await Subscribe(scope.ServiceProvider, subscriptionId, "renewer", BillingCycle.Monthly);
        var expiry = (await licenses.GetLicense(id)).Value.ExpireDateTime.DateTime;

        // Annual renewals would move the expiry by a year, so any wrongful change shows. Each
        // event has exactly one unknown field, the plan first and then the user.
        await publisher.Publish(new SubscriptionRenewed(subscriptionId, "plan-none", "renewer", BillingCycle.Annual));
        await publisher.Publish(new SubscriptionRenewed(subscriptionId, LicensingFixture.ProPlanId, "user-none", BillingCycle.Annual));

        Assert.Equal(expiry, (await licenses.GetLicense(id)).Value.ExpireDateTime.DateTime);
        // One Error entry per refused renewal, in the renew category only, with no entries at
        // other levels.
        Assert.Equal([LogLevel.Error, LogLevel.Error], LogsOf(RenewCategory, subscriptionId));
    }
}
