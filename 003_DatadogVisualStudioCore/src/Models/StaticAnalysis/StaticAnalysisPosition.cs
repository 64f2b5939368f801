namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Represents a code snippet position for code analytics.
    /// </summary>
    public record StaticAnalysisPosition
    {
        /// <summary>
        /// Gets or sets the line number.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Gets or sets the column number.
        /// </summary>
        public int Col { get; set; }
    }
}
