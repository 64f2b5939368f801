/*
 * Carries a settable, possibly null, read-only collection of CodeInsight items.
 */
using Datadog.VisualStudio.Core.Models;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.ViewModels;

public class CodeLensViewModel
{
    public IReadOnlyCollection<CodeInsight>? CodeInsights { get; set; }
}
