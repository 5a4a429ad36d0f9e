// The host's part: what an application does to load the Licensing module.
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Host;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Licensing;
using SeldeLia.DevKit.Licensing.Services;

// Puts together the services the Licensing module takes from its host, adds the module, builds the
// provider, runs the module's start-up step, and prints whether ILicenseService can be resolved.
var services = new ServiceCollection();
services.AddLogging(builder => builder.AddConsole());
services.AddLocalization();
// An unset environment variable gives an empty connection string, not null.
services.AddSingleton(new MongoDbSettings
{
    ConnectionString = Environment.GetEnvironmentVariable("LICENSING_MONGODB_CONNECTION_STRING") ?? "",
    DatabaseName = "licensing"
});
// One key for the container's lifetime, generated anew on each run.
services.AddSingleton(RSA.Create(2048));
services.AddSingleton<IPlanAccessorService, PlanCatalogue>();
services.AddSingleton<IUserAccessorService, UserDirectory>();
services.AddScoped<ICurrentUser, CurrentUser>();

services.AddLicensingModule();

using var provider = services.BuildServiceProvider();
// UseLicensingModule needs the built provider, so it comes after BuildServiceProvider.
provider.UseLicensingModule();

// GetService gives null for an unregistered service, so a missing registration is printed rather
// than thrown.
var registered = provider.GetService<ILicenseService>() is not null;
Console.WriteLine(registered ? "The Licensing module is registered." : "The Licensing module is not registered.");
