using System;
using System.Globalization;
using System.Windows.Data;
using Humanizer;

namespace Datadog.VisualStudio.Shared.Views.Converters;

/// <summary>
/// Turns a group key into a title, so a priority of High groups under "High" and a value such as
/// "MediumHigh" under "Medium High".
/// </summary>
internal class TitleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value?.ToString();
        return string.IsNullOrEmpty(text) ? "Unknown" : text.Titleize();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
