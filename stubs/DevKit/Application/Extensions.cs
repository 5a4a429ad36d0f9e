// Stand-in for the DevKit framework: registration of a module's handlers and of the framework's services.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SeldeLia.DevKit.Application.Services;

namespace SeldeLia.DevKit.Application.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the MediatR request and notification handlers of the assembly that holds <paramref name="type"/>.
    /// </summary>
    public static void RegisterHandlers(this IServiceCollection services, Type type)
    {
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(type.Assembly));
    }

    /// <summary>
    /// Registers what every module takes from the framework, once however many modules call it.
    /// </summary>
    public static void RegisterBaseModule(this IServiceCollection services, Assembly moduleAssembly)
    {
        services.TryAddScoped<IRequestDispatcher, RequestDispatcher>();
        services.TryAddSingleton<IEncryptionService, EncryptionService>();
    }
}
