/*
 * Checks the module's entry points on their own, without the shared fixture: when there is no
 * licence, AddLicensingModule adds no registrations, and UseLicensingModule throws on a null
 * provider.
 */
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Licensing.Tests;

public class StartupTests
{
    [Fact]
    public void AddLicensingModule_RegistersNothingWithoutALicence()
    {
        var services = new ServiceCollection();

        services.AddLicensingModule();

        Assert.Empty(services);
    }

    [Fact]
    public void UseLicensingModule_RefusesANullProvider()
    {
        Assert.Throws<ArgumentNullException>(() => Startup.UseLicensingModule(null!));
    }
}
