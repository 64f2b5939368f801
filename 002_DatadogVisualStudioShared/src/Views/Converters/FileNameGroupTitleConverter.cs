using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Datadog.VisualStudio.Shared.Views.Converters;

/// <summary>
/// Titles a group of insights by the file name of their first target's path, so
/// "src/Api/Handler.cs" groups under "Handler.cs"; insights without a file share a single group.
/// </summary>
internal class FileNameGroupTitleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is string filePath && !string.IsNullOrEmpty(filePath) ? Path.GetFileName(filePath) : "No file";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
