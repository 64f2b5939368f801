/*
 * Carries the name of a rule to suppress across the solution.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class SuppressRuleForSolutionMessage
{
    public SuppressRuleForSolutionMessage(string ruleName)
    {
        RuleName = ruleName;
    }

    public string RuleName { get; }
}
