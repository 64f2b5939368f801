using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Shared.Views.Converters;

[Obsolete("Use frames binding instead")]
public class InsightStackTraceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // For an insight, this returns the frames of its first target that has a stack trace, or
        // null if there is none.
        if (value is CodeInsight insight)
        {
            // this will have prominent place when there are stack traces available, but for now we only take available one
            return insight.Attributes?.Targets?.FirstOrDefault(t => t.StackTrace != null)
                      ?.StackTrace?.Frames;
        }

        // Any other value, including null, is passed through unchanged.
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
