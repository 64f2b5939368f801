using System;
using System.Globalization;
using System.Windows.Data;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Shared.Views.Converters;

/// <summary>
/// Names a frame from its profile's strings: the first value is the frame and the second the
/// profile it belongs to.
/// </summary>
internal class FrameNameConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values?.Length > 1 && values[0] is Frame frame && values[1] is Profile profile ? profile.GetFrameName(frame) : string.Empty;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
