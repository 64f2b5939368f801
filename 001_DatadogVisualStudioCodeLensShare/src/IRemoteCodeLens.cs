/*
 * Two one-method interfaces: one registers a data point by Guid, the other declares Refresh.
 */
using System;

namespace Datadog.VisualStudio.CodeLens.Shared
{
    public interface IRemoteVisualStudio
    {
        void RegisterCodeLensDataPoint(Guid id);
    }

    public interface IRemoteCodeLens
    {
        void Refresh();
    }
}
