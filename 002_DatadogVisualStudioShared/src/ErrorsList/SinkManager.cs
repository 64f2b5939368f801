/*
 * Keeps one Error List sink in step with the data source's per-file snapshots. Subscribe creates
 * it, and the constructor registers it with its TableDataSource. Its own list of snapshots already
 * pushed to the sink is matched by URL, so a newer snapshot for a file replaces the old one rather
 * than being added beside it.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.TableManager;

namespace Datadog.VisualStudio.Shared.ErrorsList;

internal class SinkManager : IDisposable
{
    private readonly ITableDataSink sink;
    private readonly TableDataSource errorList;
    /// <summary>
    /// Snapshots this sink currently shows, at most one per URL, because UpdateSink removes any
    /// match before adding.
    /// </summary>
    private readonly List<TableEntriesSnapshot> snapshots = new List<TableEntriesSnapshot>();

    internal SinkManager(TableDataSource errorList, ITableDataSink sink)
    {
        this.sink = sink;
        this.errorList = errorList;
        errorList.AddSinkManager(this);
    }

    internal void Clear()
    {
        sink.RemoveAllSnapshots();
        snapshots.Clear();
    }

    internal void UpdateSink(IEnumerable<TableEntriesSnapshot> newSnapshots)
    {
        foreach (var snapshot in newSnapshots)
        {
            // Matching is by URL only, so a snapshot passed again as the same object is swapped
            // for itself.
            var existingSnapshot = snapshots.Find(s => s.URL == snapshot.URL);

            if (existingSnapshot == null)
            {
                sink.AddSnapshot(snapshot);
            }
            else
            {
                // Removing the old entry here and adding the new one below keeps a single entry
                // for this URL.
                snapshots.Remove(existingSnapshot);
                sink.ReplaceSnapshot(existingSnapshot, snapshot);
            }

            snapshots.Add(snapshot);
        }
    }

    internal void RemoveSnapshots(IEnumerable<string> urls)
    {
        foreach (var url in urls)
        {
            var existingSnapshot = snapshots.Find(s => s.URL == url);

            if (existingSnapshot != null)
            {
                snapshots.Remove(existingSnapshot);

                sink.RemoveSnapshot(existingSnapshot);
            }
        }
    }

    public void Dispose()
    {
        // Only unregisters from the data source; the sink's shown snapshots are left as they are.
        errorList.RemoveSinkManager(this);
    }
}
