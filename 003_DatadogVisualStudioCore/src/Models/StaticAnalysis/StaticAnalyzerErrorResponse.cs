using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Represents a static analyzer error response.
    /// </summary>
    public class StaticAnalyzerErrorResponse
    {
        /// <summary>
        /// Gets or sets the exception code.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [JsonPropertyName("error")]
        public string Message { get; set; }
    }
}
