// Stand-in for the DevKit framework: the product's own licence check. It always refuses;
// no key, setting or switch passes it.
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;

public enum RegisteredModules
{
    Licensing
}

public static class LicenseValidatorExtensions
{
    public static bool ValidateLicense(this IServiceCollection services, RegisteredModules module, string moduleName)
    {
        Console.Error.WriteLine($"The {moduleName} module ({module}) has no licence, so it is not registered.");
        return false;
    }
}
