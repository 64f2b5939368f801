/*
 * Walks up the WPF visual tree from an element, itself included, to the first one whose type is
 * exactly T, skipping subclasses of T, and returns null if there is none.
 */
using System.Windows;
using System.Windows.Media;

namespace Datadog.VisualStudio.Shared.Views
{
    internal static class Extensions
    {
        internal static T VisualUpwardSearch<T>(this DependencyObject source)
            where T : class
        {
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source as T;
        }
    }
}
