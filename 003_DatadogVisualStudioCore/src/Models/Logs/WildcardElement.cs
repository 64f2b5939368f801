namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// The variable part of a cluster template, written [wildcard]…[/wildcard] in the template text.
/// </summary>
public record WildcardElement(string Content) : ILogMessageElement;
