using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Top function is basically an entry in the profiler's code hotspot view.
    ///
    /// Note: Consider inheriting from a MORE specific type when adding more custom properties.
    /// For example: MyTopFunction : ISelectable
    /// This allows us to extend functionalities in an orthogonal way.
    /// </summary>
    public partial class TopFunction : ObservableObject
    {
        /// <summary>
        /// The toolkit source generator turns this field into a public CanGoToSource property that
        /// raises change notifications, so a bound view updates when it is set. The plain
        /// properties below raise no notifications.
        /// </summary>
        [ObservableProperty]
        private bool canGoToSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="TopFunction"/> class.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="selfValue"></param>
        /// <param name="frames"></param>
        public TopFunction(string key, long selfValue, IReadOnlyCollection<Frame> frames)
        {
            Key = key;
            // The collection reference is stored as passed, and null is accepted.
            Frames = frames;
            SelfValue = selfValue;
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the self value.
        /// Value here can be timings, exceptions, etc.
        /// </summary>
        public long SelfValue { get; set; }

        /// <summary>
        /// This is set by callers and is not derived from SelfValue here. Changing it after binding
        /// does not refresh the view.
        /// </summary>
        public double Percentage { get; set; }

        /// <summary>
        /// Gets or sets the list of frames representing different properties of the function
        /// such as name, source code, etc.
        /// </summary>
        public IReadOnlyCollection<Frame> Frames { get; set; }

        /// <summary>
        /// Gets or sets the caller frames.
        /// </summary>
        /// <remarks>
        /// When the value is null, it means the data has not been
        /// loaded yet.
        ///
        /// When the value is an empty list, it means there
        /// are no child frames to the order in question, expanding
        /// the tree node should not display indicators to expand.
        /// </remarks>
        public IReadOnlyCollection<Frame> CallerHierarchy { get; set; }

        /// <summary>
        /// Gets or sets the callee frames.
        /// </summary>
        /// <remarks>
        /// When the value is null, it means the data has not been
        /// loaded yet.
        ///
        /// When the value is an empty list, it means there
        /// are no child frames to the order in question, expanding
        /// the tree node should not display indicators to expand.
        /// </remarks>
        public IReadOnlyCollection<Frame> CalleeHierarchy { get; set; }
    }
}
