/*
 * Turns an integer frame level into an indentation width for WPF bindings by multiplying it by the
 * numeric value of LevelWidth. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Datadog.VisualStudio.Shared.Views.Converters;
internal class FrameLevelConverter : IValueConverter
{
    public GridLength LevelWidth { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only LevelWidth.Value is used and its unit is ignored, so level 3 with a width of 16
        // gives 48.0. A value that is not a boxed int throws InvalidCastException.
        return ((int)value) * LevelWidth.Value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
