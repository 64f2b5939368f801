/*
 * Groups every static-analysis violation found in one span under a single light-bulb entry. Its
 * nested set holds, for each violation, a suppress action plus one apply-fix action per available
 * fix. The source builds it from the violations and the span, and the editor then asks for its
 * action sets, which are ordered so that fixes come first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

internal class StaticAnalysisActions : BaseSuggestedAction
{
    private readonly List<StaticAnalysisViolation> violations;
    private readonly Microsoft.VisualStudio.Text.SnapshotSpan range;

    public StaticAnalysisActions(List<StaticAnalysisViolation> violations, Microsoft.VisualStudio.Text.SnapshotSpan range)
    {
        this.violations = violations;
        this.range = range;
    }

    public override bool HasActionSets => true;

    public override string DisplayText => "Datadog Static Analysis";

    public override void Invoke(CancellationToken cancellationToken)
    {
        // Not used
    }

    public override Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(
            new[]
            {
                new SuggestedActionSet(
                    "CodeFix",
                    GetSuggestedActions()
                       .OrderBy(x => x.Priority))
            }.AsEnumerable());
    }

    public IEnumerable<BaseSuggestedAction> GetSuggestedActions()
    {
        foreach (var violation in violations)
        {
            // Priority 2 for suppress and 1 for fixes makes the ascending OrderBy list fixes
            // first. For a violation with two fixes, yielded as suppress, fix, fix, the set reads
            // fix, fix, suppress, and OrderBy keeps equal priorities in their yield order.
            yield return new SuppressRuleAction(violation, range)
            {
                Priority = 2
            };

            if (violation.Fixes == null || violation.Fixes.Count == 0)
            {
                continue;
            }

            foreach (var violationFix in violation.Fixes)
            {
                yield return new ApplyFixAction(range.Snapshot.TextBuffer, violationFix)
                {
                    Priority = 1
                };
            }
        }
    }
}
