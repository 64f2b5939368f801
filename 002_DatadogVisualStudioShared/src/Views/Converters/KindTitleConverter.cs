using System;
using System.Globalization;
using System.Windows.Data;
using static Datadog.VisualStudio.Core.Consts;
using Datadog.VisualStudio.Core.Util;
using Humanizer;

namespace Datadog.VisualStudio.Shared.Views.Converters;
internal class KindTitleConverter : IMultiValueConverter, IValueConverter
{
    /// <summary>
    /// These index the singular and plural forms in a Kinds entry, and Plural also serves as the
    /// count threshold of 1.
    /// </summary>
    private const int Plural = 1;
    private const int Singular = 0;
    private const string Unknown = "Unknown";

    // for bindings with multiple values, 1st is the kind and 2nd is the count of occurrences
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length <= 1)
        {
            return Unknown;
        }

        // The count must be a boxed int; a long or a null count yields Unknown.
        if (values[0] is not string kind || values[1] is not int count)
        {
            return Unknown;
        }

        return Convert(kind, count);
    }

    // for one-way bindings
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Empty kinds are rejected here, so Ensure.NotEmpty in the helper is not reached from this
        // path.
        if (value is not string kind || string.IsNullOrEmpty(kind))
        {
            return Unknown;
        }

        return Convert(kind);
    }

    private string Convert(string kind, int? count = null)
    {
        Ensure.NotEmpty(kind, nameof(kind));

        if (Kinds.ContainsKey(kind))
        {
            // With no count this gives the titleized plural; a count of 3 gives "3 " plus the
            // plural; a count of 1 or less gives the singular.
            return count == null ? Kinds[kind][Plural].Titleize() : count > Plural ? $"{count} {Kinds[kind][Plural]}" : Kinds[kind][Singular];
        }

        // for unknown kind try to return title making an attempt on pluralizing it if count is more than 1
        kind = kind.Titleize();
        // For example, "error" with a count of 3 becomes "3 errors", and with a count of 1 it
        // becomes "Error".
        return count == null ? kind : count <= Plural ? kind : $"{count} {kind.Pluralize().ToLower()}";
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
