/*
 * Checks that ProfileTypeUnit.Convert scales a raw value to a readable unit: 1,500,000 ns becomes
 * 1.5 ms, 90 s becomes 1.5 min and 2048 bytes 2 KB, while a null unit gives grouped digits.
 */
using System.Globalization;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Tests;

public class ProfileTypeUnitTests
{
    [Theory]
    [InlineData("nanosecond", 1_500_000, "1.5 ms")]
    [InlineData("microsecond", 250, "250 \u00b5s")]
    [InlineData("second", 90, "1.5 min")]
    [InlineData("hour", 48, "2 d")]
    [InlineData("byte", 2048, "2 KB")]
    [InlineData("percent", 42, "42%")]
    [InlineData(null, 1234567, "1,234,567")]
    public void FormatsValuesByUnit(string unit, long value, string expected)
    {
        // The culture is fixed to invariant so the decimal points and thousands separators in the
        // expected strings hold on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Assert.Equal(expected, new ProfileTypeUnit { Name = unit }.Convert(value));
    }
}
