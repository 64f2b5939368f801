using System.Text.RegularExpressions;

namespace Datadog.VisualStudio.Core.Telemetry;

/// <summary>
/// Hides personal data in text sent as telemetry: e-mail addresses and user names in home
/// directory paths.
/// </summary>
public static class Mask
{
    private const string Masked = "***";

    private static readonly Regex EmailRegex = new(@"[\w.+-]+@[\w-]+(\.[\w-]+)+", RegexOptions.Compiled);

    private static readonly Regex UserPathRegex = new(@"(?<=[\\/](Users|home)[\\/])[^\\/\s]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static string All(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        return UserPathRegex.Replace(EmailRegex.Replace(text, Masked), Masked);
    }
}
