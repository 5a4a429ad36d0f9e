/*
 * AutoMapper profile from License and Usage to their read DTOs. Members matched by name map by
 * convention, while the explicit rules call License's methods for the expiry flags and warning
 * threshold, count Usages, and convert the expiry timestamp to local time.
 */
using AutoMapper;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;

namespace SeldeLia.DevKit.Licensing.Infrastructure;

internal class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<License, GetLicenseDto>()
            .ForMember(dest => dest.ExpirationIsUnlimited, opt => opt.MapFrom(src => src.ExpirationIsUnlimited()))
            .ForMember(dest => dest.IsExpired, opt => opt.MapFrom(src => src.IsExpired()))
            .ForMember(dest => dest.UsagesCount, opt => opt.MapFrom(src => src.Usages.Count))
            .ForMember(dest => dest.ExpireDateTime, opt => opt.MapFrom(src => src.ExpireDateTime.ToLocalTime()))
            .ForMember(dest => dest.ExpirationWarningThresholdDays, opt => opt.MapFrom(src => src.GetExpirationWarningThresholdDays()));

        CreateMap<Usage, GetUsageDto>();
    }
}
