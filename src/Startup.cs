/*
 * Registers the licensing module's services in the dependency container and offers a matching
 * startup hook. AddLicensingModule first checks the module license. If the check passes, it
 * registers request handlers, the database context, the repository, application services, mapping
 * profiles, base module parts and validators from this assembly. UseLicensingModule only rejects a
 * null provider.
 */
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Infrastructure;
using SeldeLia.DevKit.Licensing.Services;
using Microsoft.Extensions.DependencyInjection;
using FluentValidation;

namespace SeldeLia.DevKit.Licensing;

public static class Startup
{
    public static void AddLicensingModule(this IServiceCollection services)
    {
        // A failed check returns early, so none of the registrations below happen and this
        // module's handlers cannot be resolved.
        if (!services.ValidateLicense(RegisteredModules.Licensing, "Licensing"))
            return;

        services.RegisterHandlers(typeof(Startup));

        services.AddMongoDbContext();

        services.AddDomainServices();

        services.AddApplicationServices();

        services.AddMappingProfileFromAssemblyContaining<MappingProfile>();

        services.RegisterBaseModule(typeof(Startup).Assembly);

        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);
    }

    public static void UseLicensingModule(this IServiceProvider serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);
    }
    
    private static void AddMongoDbContext(this IServiceCollection services)
    {
        // The context is scoped, so within one scope the repository and the services share the
        // same context.
        services.AddScoped<LicensingDbContext>();
    }
    
    private static void AddDomainServices(this IServiceCollection services)
    {
        services.AddScoped<ILicenseRepository, LicenseRepository>();
    }

    private static void AddApplicationServices(this IServiceCollection services)
    {
        services.AddScoped<ILicenseService, LicenseService>();
        
        services.AddScoped<ILicenseAccessorService, LicenseAccessorService>();
    }
}
