/*
 * Groups a profiling view's frame key, service name, environment and profile type ID with the view
 * model that presents it.
 */
using Datadog.VisualStudio.Core.ViewModels;

namespace Datadog.VisualStudio.Core.Views;

public class ProfilingViewInstance
{
    public string FrameKey { get; set; }

    public string ServiceName { get; set; }

    public string Environment { get; set; }

    public string ProfileTypeId { get; set; }

    public ProfilingViewModel ViewModel { get; set; }
}
