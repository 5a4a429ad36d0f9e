using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Licensing.Services;

namespace SeldeLia.DevKit.Licensing.Tests;

[Collection(nameof(LicensingCollection))]
public class LicenseJobTests(LicensingFixture fixture)
{
    [Fact]
    public async Task CreateLicense_StoresTheLicence()
    {
        await using var scope = fixture.Scope("user-create");
        var input = LicensingFixture.NewLicense("user-create", BillingCycle.Annual);

        var id = await fixture.CreateLicense(scope.ServiceProvider, input);

        var license = (await scope.ServiceProvider.GetRequiredService<ILicenseService>().GetLicense(id)).Value;
        Assert.Equal(input.Email, license.Email);
    }
}
