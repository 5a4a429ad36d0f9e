// Stand-in for the DevKit framework: DTOs shared between modules.
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Contracts.Dtos;

public class GetEntityDto
{
    public string Id { get; set; } = "";
}

public class TimestampDto
{
    public DateTime DateTime { get; set; }
}

public class SearchInputDto
{
    public string? Term { get; set; }
    public int RecordsPerPage { get; set; }
    public int PageNumber { get; set; }
    public SortOrder SortOrder { get; set; }
    public DateTime? FromDateTime { get; set; }
    public DateTime? ToDateTime { get; set; }
}

public class SearchOutputDto<T>
{
    public long TotalRecords { get; set; }
    public IEnumerable<T> Items { get; set; } = [];
}

public class GetUsageCheckInfoDto
{
    public string UsageId { get; set; } = "";
    public DateTime LastUsageCheck { get; set; }
    public DateTime NextUsageCheck { get; set; }
    public string Signature { get; set; } = "";
}

public class GetPlanDto : GetEntityDto
{
    public PlanType Type { get; set; }
    public string SystemName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int Level { get; set; }
}

public class GetUserDto : GetEntityDto
{
    public string Email { get; set; } = "";
}
