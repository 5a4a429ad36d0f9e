/*
 * Tests the License aggregate directly, with no container or store. Creating a licence checks the
 * required fields and the email, and sets the first expiry from the billing cycle, with Lifetime
 * flagged as unlimited. Renew extends the stored expiry. Create fills in valid defaults, so each
 * case changes only the field under test.
 */
using System.Security.Cryptography;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Licensing.Domain;

namespace SeldeLia.DevKit.Licensing.Tests;

public class DomainTests
{
    /// <summary>
    /// Static, so the key is generated once and shared by every test in the class.
    /// </summary>
    private static readonly IEncryptionService Signer = new EncryptionService(RSA.Create(2048));

    private static License Create(string userId = "user-1", string email = "owner@example.com", string subscriptionId = "sub-1",
        string planId = "plan-1", BillingCycle billingCycle = BillingCycle.Monthly) =>
        License.CreateLicense(Signer, userId, email, LicenseMode.Production, subscriptionId, planId, billingCycle, "PRO", 2);

    [Fact]
    public void CreateLicense_RefusesBlankFieldsAndMalformedEmail()
    {
        // Whitespace-only, empty and null each count as missing. "owner.example.com" is not blank,
        // so it gets the not-valid message instead.
        Assert.Equal("The User Id field is required.", Assert.Throws<DomainException>(() => Create(userId: " ")).Message);
        Assert.Equal("The Subscription Id field is required.", Assert.Throws<DomainException>(() => Create(subscriptionId: "")).Message);
        Assert.Equal("The Plan Id field is required.", Assert.Throws<DomainException>(() => Create(planId: null!)).Message);
        Assert.Equal("The Email field is required.", Assert.Throws<DomainException>(() => Create(email: " ")).Message);
        Assert.Equal("The Email field is not valid.", Assert.Throws<DomainException>(() => Create(email: "owner.example.com")).Message);
    }

    [Theory]
    [InlineData(BillingCycle.Monthly, 1)]
    [InlineData(BillingCycle.Annual, 12)]
    [InlineData(BillingCycle.Lifetime, 1200)]
    public void CreateLicense_SetsTheFirstExpiryByBillingCycle(BillingCycle billingCycle, int months)
    {
        // Taken before creation, so the ±5-second window covers the time creation takes. Lifetime
        // is 1200 months, which is now plus 100 years.
        var expected = DateTime.UtcNow.AddMonths(months);

        var license = Create(billingCycle: billingCycle);

        Assert.InRange(license.ExpireDateTime.DateTime, expected.AddSeconds(-5), expected.AddSeconds(5));
        Assert.Equal(billingCycle == BillingCycle.Lifetime, license.ExpirationIsUnlimited());
    }

    [Fact]
    public void Renew_AddsTheCycleToTheStoredExpiry()
    {
        var license = Create();
        var expiry = license.ExpireDateTime.DateTime;

        license.Renew(BillingCycle.Annual);

        // A monthly licence expires one month from now; an annual renewal adds twelve months to
        // that, giving now plus thirteen months exactly.
        Assert.Equal(expiry.AddYears(1), license.ExpireDateTime.DateTime);
    }
}
