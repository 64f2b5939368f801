using System;
using System.Globalization;
using System.Windows.Data;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Shared.Views.Converters;

/// <summary>
/// Formats a profile value in its unit: the first value is the number and the second the profile
/// type's unit, so 1500 with a nanosecond unit reads as a duration. Without a unit the number is
/// shown with grouped digits.
/// </summary>
internal class ValueConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length == 0 || values[0] is not long value)
        {
            return string.Empty;
        }

        return values.Length > 1 && values[1] is ProfileTypeUnit unit ? unit.Convert(value) : value.ToString("n0", culture);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
