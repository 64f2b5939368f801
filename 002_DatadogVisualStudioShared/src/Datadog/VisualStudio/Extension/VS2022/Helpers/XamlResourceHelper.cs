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
    /// Merges the icon dictionary into the application resources. Any failure is logged and not
    /// rethrown, so the caller continues without the icons.
    /// </summary>
    internal static void LoadXamlResourceDictionaries(ILogger logger)
    {
        try
        {
            var resourceDictionary = new ResourceDictionary()
                                     {
                                         Source = new System.Uri(
                                             Uri + @"Resources/Icons.xaml",
                                             UriKind.Absolute)
                                     };

            resourceDictionary.BeginInit();
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            resourceDictionary.EndInit();
        }
        catch (Exception ex)
        {
            logger.LogError(
                ex,
                "Failed to load resource dictionaries.");
        }
    }
}
