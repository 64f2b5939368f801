using System;
using System.Windows;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Extension.VS2022.Helpers;

internal class XamlResourceHelper
{
    /// <summary>
    /// This pack URI points into the named assembly, so the name must match the built assembly.
    /// </summary>
    private const string Uri = "pack://application:,,,/Datadog.VisualStudio.Extension.VS2022;component/";

    /// <summary>
    /// Merges the icon and style dictionaries into the application resources, where the views find
    /// them. Any failure is logged and not rethrown, so the caller continues without them.
    /// </summary>
    internal static void LoadXamlResourceDictionaries(ILogger logger)
    {
        try
        {
            foreach (var name in new[] { @"Resources/Styles.xaml", @"Resources/Icons.xaml" })
            {
                var resourceDictionary = new ResourceDictionary()
                                         {
                                             Source = new System.Uri(
                                                 Uri + name,
                                                 UriKind.Absolute)
                                         };

                resourceDictionary.BeginInit();
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                resourceDictionary.EndInit();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(
                ex,
                "Failed to load resource dictionaries.");
        }
    }
}
