namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// The tokens of a cluster's template.
/// </summary>
public class ClusterTemplateTokens
{
    public ClusterTemplateTokens(List<Token> tokens)
    {
        Tokens = tokens;
    }

    public List<Token> Tokens { get; }
}
