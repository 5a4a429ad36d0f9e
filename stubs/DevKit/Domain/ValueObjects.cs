// Stand-in for the DevKit framework: the timestamp value object.
namespace SeldeLia.DevKit.Domain.ValueObjects;

public class Timestamp
{
    private Timestamp(DateTime dateTime)
    {
        DateTime = dateTime;
    }

    /// <summary>
    /// UTC, except on a timestamp made by ToLocalTime.
    /// </summary>
    public DateTime DateTime { get; private set; }

    public static Timestamp Create(DateTime dateTime) => new(dateTime.ToUniversalTime());

    public Timestamp ToLocalTime() => new(DateTime.ToLocalTime());
}
