using System;
using System.Globalization;
using System.Windows.Data;

namespace Datadog.VisualStudio.Shared.Views.Converters;

/// <summary>
/// Titles a group of insights by the service of their first target; insights without one share a
/// single group.
/// </summary>
internal class ServiceGroupTitleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is string service && !string.IsNullOrEmpty(service) ? service : "No service";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
