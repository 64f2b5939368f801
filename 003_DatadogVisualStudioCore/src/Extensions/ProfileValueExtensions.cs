namespace Datadog.VisualStudio.Core.Extensions;

/// <summary>
/// Formats a profile value measured in a time unit, in the largest unit that keeps it at or above
/// one, e.g. 1500000 nanoseconds as "1.5 ms".
/// </summary>
public static class ProfileValueExtensions
{
    private static readonly (double Nanoseconds, string Symbol)[] Units =
    {
        (86400e9, "d"),
        (3600e9, "h"),
        (60e9, "min"),
        (1e9, "s"),
        (1e6, "ms"),
        (1e3, "\u00b5s"),
        (1, "ns"),
    };

    public static string Nanoseconds(this long value) => Format(value);

    public static string Microseconds(this long value) => Format(value * 1e3);

    public static string FromSeconds(this long value) => Format(value * 1e9);

    public static string FromMinutes(this long value) => Format(value * 60e9);

    public static string FromHours(this long value) => Format(value * 3600e9);

    public static string FromDays(this long value) => Format(value * 86400e9);

    private static string Format(double nanoseconds)
    {
        var unit = Units.FirstOrDefault(u => Math.Abs(nanoseconds) >= u.Nanoseconds);
        if (unit.Symbol == null)
        {
            unit = Units[Units.Length - 1];
        }

        return string.Format("{0:0.##} {1}", nanoseconds / unit.Nanoseconds, unit.Symbol);
    }
}
