/*
 * Marks a stack trace frame as navigable when a regex finds text that looks like a method call and
 * the symbol locator confirms it can open that symbol. Errors are logged and never rethrown.
 */
using System.Text.RegularExpressions;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Util;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.CodeInsights.Impl;

public class StackTraceMapper(ILogger logger, ISymbolLocator symbolLocator) : IStackTraceMapper
{
    /// <summary>
    /// Matches an optional dotted type prefix followed by a method name and a lazily matched
    /// argument list. For example, "at App.Foo.Bar(Int32 x) in ..." yields "App.Foo.Bar(Int32 x)".
    /// </summary>
    private const string RegexPattern = @"([A-Za-z0-9<>_`]+\.)*((.ctor|[A-Za-z0-9<>_\[,\]])+\(.*?\))";
    private static readonly Regex Regex = new(RegexPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public async Task TryMapFrameAsync(StackTraceFrame frame)
    {
        Ensure.NotNull(frame, nameof(TryMapFrameAsync));
        Ensure.NotEmpty(frame.Text, nameof(TryMapFrameAsync));

        try
        {
            var match = Regex.Match(frame.Text);
            // The locator is asked only when the regex matched. If it throws, CanGoToSource keeps
            // its previous value.
            frame.CanGoToSource = match.Success && await symbolLocator.CanGoToSourceAsync(match.Value);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to map stack trace frame '{frame}'.", frame.Text);
        }
    }
}
