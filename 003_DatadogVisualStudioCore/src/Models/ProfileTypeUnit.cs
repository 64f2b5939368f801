/*
 * Turns a raw profile value into display text based on the unit's name, using extension methods
 * for time units and Humanizer's ByteSize for bit and byte units.
 */
using System;
using Datadog.VisualStudio.Core.Extensions;
using Humanizer;

namespace Datadog.VisualStudio.Core.Models
{
    public class ProfileTypeUnit
    {
        public string? Name { get; set; }
        public string? Family { get; set; }

        public string Convert(long value)
        {
            // Name is matched exactly and case-sensitively; 42 as "percent" gives "42%", and a
            // null or unknown Name falls through to a grouped integer, such as "1,234,567" under
            // an English culture.
            return Name switch
            {
                "percent" => string.Format("{0}%", value),
                "nanosecond" => value.Nanoseconds(),
                "microsecond" => value.Microseconds(),
                "second" => value.FromSeconds(),
                "minute" => value.FromMinutes(),
                "hour" => value.FromHours(),
                "day" => value.FromDays(),
                "bit" => value.Bits().ToString(),
                "byte" => value.Bytes().ToString(),
                "kilobyte" => value.Kilobytes().ToString(),
                "megabyte" => value.Megabytes().ToString(),
                "gigabyte" => value.Gigabytes().ToString(),
                "terabyte" => value.Terabytes().ToString(),
                _ => String.Format("{0:n0}", value)
            };
        }
    }
}
