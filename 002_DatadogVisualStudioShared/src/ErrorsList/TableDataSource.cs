/*
 * Acts as the single Datadog source for the Visual Studio Error List and holds one snapshot of
 * errors per file name. AddErrors and Clear change that dictionary under the lock on _managers,
 * then UpdateAllSinks pushes every stored snapshot to every subscribed SinkManager. The table
 * manager's Subscribe call creates SinkManagers, which add and remove themselves through
 * AddSinkManager and RemoveSinkManager. When a solution closes, everything is cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Shared.Extensions;
using Microsoft;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.TableManager;
using Microsoft.VisualStudio.Threading;

namespace Datadog.VisualStudio.Shared.ErrorsList;

internal sealed class TableDataSource : ITableDataSource
{
    /// <summary>
    /// Filled on the first read of Instance and then reused for the rest of the process.
    /// </summary>
    private static TableDataSource? _cachedInstance;

    /// <summary>
    /// Keyed by file name, one snapshot per file; also guarded by the lock on _managers.
    /// </summary>
    private readonly Dictionary<string, TableEntriesSnapshot?> _snapshots;
    private readonly List<SinkManager> _managers = new List<SinkManager>();

    private TableDataSource()
    {
        // The constructor runs on the first read of Instance, so that first read has to happen on
        // the UI thread.
        ThreadHelper.ThrowIfNotOnUIThread();

        _snapshots = new Dictionary<string, TableEntriesSnapshot?>();

        var componentModel = ServiceProvider.GlobalProvider.GetService(typeof(SComponentModel)) as IComponentModel;

        Assumes.Present(componentModel);

        // This has to run before the next line, because it is what sets the imported
        // TableManagerProvider property.
        componentModel!.DefaultCompositionService.SatisfyImportsOnce(this);

        var manager = TableManagerProvider.GetTableManager(StandardTables.ErrorsTable);

        // Use the max number of columns possible
        manager.AddSource(this, StandardTableKeyNames.ErrorCategory, StandardTableKeyNames.ErrorSeverity, StandardTableKeyNames.ErrorCode,
                          StandardTableKeyNames.ErrorSource, StandardTableKeyNames.BuildTool, StandardTableKeyNames.Text, StandardTableKeyNames.DocumentName, StandardTableKeyNames.Line,
                          StandardTableKeyNames.Column);

        // Weak registration, so the messenger holds no strong reference to this instance.
        WeakReferenceMessenger.Default.Register<SolutionChangedMessage>(this, OnSolutionChanged);
    }

    [Import]
    public ITableManagerProvider TableManagerProvider { get; set; }

    public static TableDataSource Instance => _cachedInstance ??= new TableDataSource();

    /// <summary>
    /// Counts files that have a snapshot, so a file added with an empty error list still makes this
    /// true.
    /// </summary>
    public bool HasErrors => _snapshots?.Count > 0;

    public string SourceTypeIdentifier => "Error_TaskProvider";

    public string Identifier => "8f4c6af3-30eb-426f-b790-3fb1b73d667f";

    public string DisplayName => "Datadog";

    public IDisposable Subscribe(ITableDataSink sink)
    {
        // A new sink receives the existing snapshots only when UpdateAllSinks next runs.
        return new SinkManager(this, sink);
    }

    public void AddSinkManager(SinkManager manager)
    {
        lock (_managers)
        {
            _managers.Add(manager);
        }
    }

    public void RemoveSinkManager(SinkManager manager)
    {
        lock (_managers)
        {
            _managers.Remove(manager);
        }
    }

    public void UpdateAllSinks()
    {
        lock (_managers)
        {
            foreach (var manager in _managers)
            {
                // Each manager gets every stored snapshot and adds or replaces them by URL.
                manager.UpdateSink(_snapshots.Values);
            }
        }
    }

    public void AddErrors(IEnumerable<DisplayError> errors, string projectName, string fileName)
    {
        if (errors == null)
        {
            throw new ArgumentNullException(nameof(errors));
        }

        if (string.IsNullOrEmpty(projectName))
        {
            throw new ArgumentNullException(nameof(projectName));
        }

        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        // Assigning by key replaces any earlier snapshot for the same file, so repeated calls
        // never stack entries.
        lock (_managers)
        {
            // Replace snapshot for this file
            _snapshots[fileName] = new TableEntriesSnapshot(errors, projectName, fileName);
        }

        // Called after the lock is released; it takes the same lock again itself.
        UpdateAllSinks();
    }

    public void Clear(params string[] URLs)
    {
        lock (_managers)
        {
            foreach (var url in URLs)
            {
                // URLs that are not stored, including repeats in the array, are skipped here;
                // managers also ignore them.
                if (_snapshots.ContainsKey(url))
                {
                    _snapshots[url]?.Dispose();
                    _snapshots.Remove(url);
                }
            }

            foreach (var manager in _managers)
            {
                manager.RemoveSnapshots(URLs);
            }
        }

        // Pushes the snapshots that remain so the sinks show the current set.
        UpdateAllSinks();
    }

    public void Clear()
    {
        lock (_managers)
        {
            // Disposal happens while only reading keys; the dictionary is emptied after the loop
            // so the enumeration is never changed mid-loop.
            foreach (var key in _snapshots.Keys)
            {
                _snapshots[key]?.Dispose();
            }

            _snapshots.Clear();

            foreach (var manager in _managers)
            {
                manager.Clear();
            }
        }

        UpdateAllSinks();
    }

    private void OnSolutionChanged(object recipient, SolutionChangedMessage message)
    {
        if (message.IsSolutionOpen)
        {
            // Do nothing for now when a solution opens
            return;
        }

        // A final catch all when we close a solution
        try
        {
            // Any exception from clearing is swallowed so that closing the solution carries on.
            Clear();
        }
        catch
        {
        }
    }
}
