using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Shared.Views.Converters;

/// <summary>
/// Lists a call tree as rows: each root followed by its descendants, depth first, so a grid shows
/// the whole tree and hides the rows of collapsed frames through their IsVisible.
/// </summary>
internal class FlattenFramesConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value as IEnumerable<Frame>)?.SelectMany(frame => frame.Flatten()).ToList();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
