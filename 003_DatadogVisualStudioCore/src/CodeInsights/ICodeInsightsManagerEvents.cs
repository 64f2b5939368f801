namespace Datadog.VisualStudio.Core.CodeInsights;

/// <summary>
/// Marks the receiver of the messages that change the loaded code insights.
/// </summary>
public interface ICodeInsightsManagerEvents
{
}
