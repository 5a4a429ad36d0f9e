// Stand-in for the DevKit framework: AutoMapper set-up for a module.
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Infrastructure.Mapping;

public static class MappingExtensions
{
    /// <summary>
    /// Adds the mapping profiles of <typeparamref name="T"/>'s assembly and the framework's own maps.
    /// </summary>
    public static void AddMappingProfileFromAssemblyContaining<T>(this IServiceCollection services)
    {
        services.AddAutoMapper(cfg => cfg.CreateMap<Timestamp, TimestampDto>(), typeof(T).Assembly);
    }
}
