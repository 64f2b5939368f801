/*
 * Constant identity and metadata for the extension package.
 */
namespace Datadog.VisualStudio.Extension.VS2022;

internal sealed class Vsix
{
    /// <summary>
    /// A GUID string written without braces.
    /// </summary>
    public const string Id = "35F67731-44BF-43E9-9CA8-7BFBA8132CB5";
    public const string Name = "Datadog";
    public const string Description = "Datadog extension for Visual Studio 2022";
    public const string Language = "en-US";
    public const string Version = "1.0.0.0";
    public const string Author = "Datadog";
    public const string Tags = "Datadog";
}
