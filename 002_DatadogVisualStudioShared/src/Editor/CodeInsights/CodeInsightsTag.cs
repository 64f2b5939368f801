/*
 * Tag that holds the code insights found for one editor line, so an adornment can show them. It
 * keeps the collection it is given.
 */
using System.Collections.Generic;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Shared.Editor.Adornments;

namespace Datadog.VisualStudio.Shared.Editor.CodeInsights;

internal class CodeInsightsTag : AdornmentTag, ICodeInsightsAdornmentTag
{
    public CodeInsightsTag(IReadOnlyCollection<CodeInsight> codeInsights)
    {
        CodeInsights = codeInsights;
    }

    public IReadOnlyCollection<CodeInsight> CodeInsights { get; }
}
