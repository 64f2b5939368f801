/*
 * Request base holding a file path, a start and length span, and project and document ids.
 */
namespace Datadog.VisualStudio.CodeLens.Shared
{
    public abstract class BaseInsightsRequest
    {
        public string FilePath { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public string ProjectId { get; set; }
        public string DocumentId { get; set; }
    }
}
