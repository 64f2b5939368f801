namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Represents a violation source.
    /// </summary>
    public class StaticAnalysisViolation
    {
        /// <summary>
        /// This is null when the JSON omits it, and End behaves the same.
        /// </summary>
        public StaticAnalysisPosition Start { get; set; }

        public StaticAnalysisPosition End { get; set; }

        public string Message { get; set; }
    }
}
