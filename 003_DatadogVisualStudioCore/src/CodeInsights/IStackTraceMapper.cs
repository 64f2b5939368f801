/*
 * Makes one asynchronous attempt to map a single stack trace frame.
 */
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Core.CodeInsights;

public interface IStackTraceMapper
{
    Task TryMapFrameAsync(StackTraceFrame frame);
}
