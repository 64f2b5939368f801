/*
 * Carries a read-only collection of code insights and nothing else.
 */
using System.Collections.Generic;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.ViewModels.Impl
{
    public class CodeLensViewModel
    {
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public IReadOnlyCollection<CodeInsight> CodeInsights { get; set; }
    }
}
