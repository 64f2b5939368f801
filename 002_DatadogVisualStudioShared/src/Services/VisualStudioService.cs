/*
 * Wraps Visual Studio shell services for the rest of the extension. These cover the solution and
 * its projects, recent solutions, documents, commands, status-bar text and progress, info bars,
 * toolbars, the Error List and method names from the compilations. Most methods switch to the main
 * thread before they call the shell interfaces, and the hierarchy helpers check this with
 * ThrowIfNotOnUIThread. Instance state is limited to two fields: the status-bar progress cookie,
 * kept between progress calls, and a flag that stops the status-bar view from being added twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Community.VisualStudio.Toolkit;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.CodeAnalysis;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using CommandBars = Microsoft.VisualStudio.CommandBars.CommandBars;
using DTE = EnvDTE.DTE;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Datadog.VisualStudio.Shared.Services;

/// <summary>
/// The extension's way into Visual Studio: the solution and its projects, documents, the status bar,
/// info bars, the Error List, the toolbars and the list of recent solutions.
/// </summary>
internal class VisualStudioService : IVisualStudioService
{
    /// <summary>
    /// The most-recently-used list of projects and solutions.
    /// </summary>
    private static readonly Guid RecentProjectsList = new("01235aad-8f1b-429f-9d02-61a0101ea275");

    /// <summary>
    /// The names the command table gives the extension's two toolbars.
    /// </summary>
    private static readonly string[] ToolbarNames = { "Datadog", "Datadog Environment" };

    private readonly ILogger logger;
    /// <summary>
    /// The status bar hands back this cookie from Progress and expects it on later calls for the
    /// same bar.
    /// </summary>
    private uint statusBarProgressCookie;
    /// <summary>
    /// Set only after the view is inserted, so a call that fails to find the panel leaves a later
    /// call free to try again.
    /// </summary>
    private bool statusBarCreated;

    public VisualStudioService(ILogger logger)
    {
        this.logger = logger;
    }

    public async Task<bool> IsSolutionOpenAsync()
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var solution = await GetSolutionAsync();
        // True only when the property call succeeds and returns a boxed true; a failed call or any
        // other value counts as not open.
        return ErrorHandler.Succeeded(solution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out var isOpen)) && isOpen is true;
    }

    /// <summary>
    /// The solutions of Visual Studio's recent list, newest first.
    /// </summary>
    public async Task<IReadOnlyCollection<string>> GetRecentSolutionsAsync(bool checkFileExists)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var store = await VS.GetServiceAsync<SVsMRUItemsStore, IVsMRUItemsStore>();
        // At most 100 entries are read. The store returns how many it wrote, and Take uses that
        // count, so unused slots at the end are skipped.
        var items = new string[100];
        // The GUID is copied to a local because the store takes it by ref, and a static readonly
        // field cannot be passed by ref outside the static constructor.
        var list = RecentProjectsList;
        // Entries are then cut at the first '|'. Only paths ending in .sln are kept, and they are
        // checked on disk when checkFileExists is set.
        var count = store.GetMRUItems(ref list, string.Empty, (uint)items.Length, items);

        // An entry is the path followed by '|' and details of the entry.
        return items.Take((int)count)
                    .Select(item => item?.Split('|')[0])
                    .Where(path => path != null && path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase) && (!checkFileExists || File.Exists(path)))
                    .ToList();
    }

    /// <summary>
    /// Opens the file, in the preview tab when asked, and puts the caret on the zero-based line (the
    /// lines of SourceLocation) when it is not negative.
    /// </summary>
    public async Task OpenFileAsync(string file, int line = 0, bool preview = false)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        DocumentView document;
        if (preview)
        {
            // The provisional state opens the document in the preview tab. The scope covers only
            // the OpenAsync call, so later documents open normally.
            using (new NewDocumentStateScope(__VSNEWDOCUMENTSTATE.NDS_Provisional, VSConstants.NewDocumentStateReason.Navigation))
            {
                document = await VS.Documents.OpenAsync(file);
            }
        }
        else
        {
            document = await VS.Documents.OpenAsync(file);
        }

        // A negative line means open the file without moving the caret. A null document, or one
        // without a text view, also stops here.
        if (line < 0 || document?.TextView is not { } view)
        {
            return;
        }

        var snapshot = view.TextBuffer.CurrentSnapshot;
        var start = snapshot.GetLineFromLineNumber(Math.Min(line, snapshot.LineCount - 1)).Start;
        view.Caret.MoveTo(start);
        // A zero-length span at the line start is scrolled to the centre of the view.
        view.ViewScroller.EnsureSpanVisible(new SnapshotSpan(start, 0), EnsureSpanVisibleOptions.AlwaysCenter);
    }

    public Task PreviewFileAsync(string file, int line) => OpenFileAsync(file, line, preview: true);

    public async Task OpenSolutionAsync(string file)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var solution = await GetSolutionAsync();
        // Any failing HRESULT from opening the solution is thrown as an exception.
        ErrorHandler.ThrowOnFailure(solution.OpenSolutionFile(0, file));
    }

    public Task IsFileOpenAsync(string file) => VS.Documents.IsOpenAsync(file);

    /// <summary>
    /// Runs the command by its name; a command that is not ready yet (as at start-up) is tried again,
    /// up to maxRetries times, half a second apart.
    /// </summary>
    public async Task<bool> ExecuteCommandAsync(string command, string argument = null, int maxRetries = 5)
    {
        // attempt counts the tries that have already failed. With maxRetries 5 there are 6 tries
        // and 5 waits of 500 ms; with 0 there is one try and no wait.
        for (var attempt = 0; ; attempt++)
        {
            if (await VS.Commands.ExecuteAsync(command, argument ?? string.Empty))
            {
                return true;
            }

            if (attempt >= maxRetries)
            {
                logger.LogWarning("Command '{command}' did not run.", command);
                return false;
            }

            await Task.Delay(500);
        }
    }

    /// <summary>
    /// The folder of the solution's user options file (the .vs folder).
    /// </summary>
    public async Task<string> GetSolutionUserDirectoryAsync()
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var solution = await GetSolutionAsync();
        ErrorHandler.ThrowOnFailure(solution.GetSolutionInfo(out _, out _, out var userOptionsFile));
        // An empty user-options path gives null instead of a folder.
        return string.IsNullOrEmpty(userOptionsFile) ? null : Path.GetDirectoryName(userOptionsFile);
    }

    public async Task ShowStatusBarMessageAsync(string message)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var statusBar = await GetStatusBarAsync();
        statusBar.SetText(message);
    }

    /// <summary>
    /// Shown above the document of fileName when it is open, else in the main window.
    /// </summary>
    public async Task ShowInfoBarMessageAsync(string message, string fileName = null)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        // The same model serves both paths: an info bar in the document's frame, or one in the
        // main window.
        var model = new InfoBarModel(message, KnownMonikers.StatusInformation, isCloseButtonVisible: true);
        // Each condition depends on the one before it: the document must be open, its frame must
        // expose an info-bar host, and that host must be an IVsInfoBarHost. If any of these fails,
        // the message goes to the main window instead.
        if (!string.IsNullOrEmpty(fileName)
            && VsShellUtilities.IsDocumentOpen(ServiceProvider.GlobalProvider, fileName, Guid.Empty, out _, out _, out var frame)
            && ErrorHandler.Succeeded(frame.GetProperty((int)__VSFPROPID7.VSFPROPID_InfoBarHost, out var host))
            && host is IVsInfoBarHost infoBarHost)
        {
            var factory = await VS.GetServiceAsync<SVsInfoBarUIFactory, IVsInfoBarUIFactory>();
            infoBarHost.AddInfoBar(factory.CreateInfoBar(model));
            return;
        }

        // When CreateAsync gives null, nothing is shown.
        var infoBar = await VS.InfoBar.CreateAsync(model);
        if (infoBar != null)
        {
            await infoBar.TryShowInfoBarUIAsync();
        }
    }

    public Task<bool> OpenFolderAsync(string path) => ExecuteCommandAsync(VisualStudioCommands.OpenFolder, path);

    public async Task<string> GetActiveDocumentFileNameAsync()
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var selection = await VS.GetServiceAsync<SVsShellMonitorSelection, IVsMonitorSelection>();
        // The focused document frame is read from the shell's selection and its document moniker
        // is returned when it is a string. Any failed call or other value gives null.
        if (ErrorHandler.Succeeded(selection.GetCurrentElementValue((uint)VSConstants.VSSELELEMID.SEID_DocumentFrame, out var value))
            && value is IVsWindowFrame frame
            && ErrorHandler.Succeeded(frame.GetProperty((int)__VSFPROPID.VSFPROPID_pszMkDocument, out var document)))
        {
            return document as string;
        }

        return null;
    }

    /// <summary>
    /// The name of the first project holding the file; null when none does.
    /// </summary>
    public async Task<string> GetProjectNameAsync(string fileName, CancellationToken cancellationToken)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        foreach (var project in await GetProjectsAsync())
        {
            // Cancellation is checked once per project, before each lookup.
            cancellationToken.ThrowIfCancellationRequested();
            // Projects are checked in enumeration order, so the first that reports the document
            // decides the result. Hierarchies that are not IVsProject are skipped.
            if (project is IVsProject vsProject
                && ErrorHandler.Succeeded(vsProject.IsDocumentInProject(fileName, out var found, new VSDOCUMENTPRIORITY[1], out _))
                && found != 0)
            {
                return GetName(project);
            }
        }

        return null;
    }

    /// <summary>
    /// Every file of every loaded project, with the project's name.
    /// </summary>
    public async Task<IReadOnlyCollection<SolutionItemInfo>> GetSolutionItemsAsync()
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var items = new List<SolutionItemInfo>();
        foreach (var project in await GetProjectsAsync())
        {
            // The walk starts at the project root, and the root item itself is never added as a
            // file.
            AddFiles(project, VSConstants.VSITEMID_ROOT, GetName(project), items);
        }

        return items;
    }

    public async Task<IReadOnlyCollection<string>> GetSolutionFilesAsync()
    {
        // A file listed by several projects appears once; paths are compared ignoring case.
        return (await GetSolutionItemsAsync()).Select(item => item.FileName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// The progress bar runs until progress reaches total, which clears it.
    /// </summary>
    public async Task ShowStatusBarProgressAsync(string message, int progress, int total)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var statusBar = await GetStatusBarAsync();
        // Progress at or above total ends the bar. For example, 10 of 10 clears it, while 3 of 10
        // shows it 30% full. Negative values are raised to zero before the cast to uint.
        var inProgress = progress < total;
        statusBar.Progress(ref statusBarProgressCookie, inProgress ? 1 : 0, message, (uint)Math.Max(progress, 0), (uint)Math.Max(total, 0));
        if (!inProgress)
        {
            // Setting the cookie back to zero makes the next call start a new progress bar.
            statusBarProgressCookie = 0;
        }
    }

    public void ShowToolBar()
    {
        // Run blocks the caller until the work on the main thread is done, so both toolbars are
        // visible when the method returns.
        ThreadHelper.JoinableTaskFactory.Run(async () =>
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var dte = await VS.GetServiceAsync<SDTE, DTE>();
            var commandBars = (CommandBars)dte.CommandBars;
            foreach (var name in ToolbarNames)
            {
                commandBars[name].Visible = true;
            }
        });
    }

    public void CreateErrorList()
    {
        ThreadHelper.JoinableTaskFactory.Run(async () =>
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var shell = await VS.GetServiceAsync<SVsUIShell, IVsUIShell>();
            var errorList = new Guid(ToolWindowGuids80.ErrorList);
            // FTW_fForceCreate makes the shell create the Error List window if it does not exist
            // yet; the window is then shown.
            if (ErrorHandler.Succeeded(shell.FindToolWindow((uint)__VSFINDTOOLWIN.FTW_fForceCreate, ref errorList, out var frame)))
            {
                frame.Show();
            }
        });
    }

    public async Task<bool> HasUnsavedChangesAsync(string filePath)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var table = await VS.GetServiceAsync<SVsRunningDocumentTable, IVsRunningDocumentTable4>();
        // IsMonikerValid is checked first, so a file that is not in the running document table
        // counts as saved and no cookie is looked up for it.
        return table.IsMonikerValid(filePath) && table.IsDocumentDirty(table.GetDocumentCookie(filePath));
    }

    /// <summary>
    /// "namespace.class.method" for every method declared in the solution's projects, the form the
    /// profiler's frames are matched in.
    /// </summary>
    public async Task<ISet<string>> GetAllMethodNamesInCurrentSolutionAsync()
    {
        var componentModel = await VS.GetServiceAsync<SComponentModel, IComponentModel>();
        var workspace = componentModel.GetService<VisualStudioWorkspace>();
        var names = new HashSet<string>();
        foreach (var project in workspace.CurrentSolution.Projects.Where(project => project.SupportsCompilation))
        {
            var compilation = await project.GetCompilationAsync();
            // Names come from each project's own assembly, starting at its global namespace, so
            // referenced assemblies are not walked. A null compilation adds nothing.
            AddMethodNames(compilation?.Assembly.GlobalNamespace, names);
        }

        return names;
    }

    /// <summary>
    /// Docks the view at the right of Visual Studio's status bar, once.
    /// </summary>
    public async Task CreateStatusBarAsync(Func<IView> viewFactory)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        // The flag makes repeated calls return without adding the view again.
        if (statusBarCreated)
        {
            return;
        }

        // The main window's visual tree is searched for a DockPanel named StatusBarPanel. The view
        // factory is called only when that panel is found.
        if (FindElement(Application.Current.MainWindow, "StatusBarPanel") is DockPanel panel && viewFactory() is UIElement view)
        {
            DockPanel.SetDock(view, Dock.Right);
            // A first child docked to the right takes the rightmost place, ahead of the panel's
            // other children.
            panel.Children.Insert(0, view);
            statusBarCreated = true;
        }
        else
        {
            logger.LogWarning("The status bar was not found.");
        }
    }

    private static async Task<IVsSolution> GetSolutionAsync()
    {
        return await VS.GetServiceAsync<SVsSolution, IVsSolution>();
    }

    private static async Task<IVsStatusbar> GetStatusBarAsync()
    {
        return await VS.GetServiceAsync<SVsStatusbar, IVsStatusbar>();
    }

    private static async Task<IReadOnlyList<IVsHierarchy>> GetProjectsAsync()
    {
        var solution = await GetSolutionAsync();
        var projects = new List<IVsHierarchy>();
        var any = Guid.Empty;
        // EPF_LOADEDINSOLUTION lists only loaded projects. The empty GUID is not used as a filter,
        // because the match-type flag is not set.
        if (ErrorHandler.Succeeded(solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref any, out var enumerator)))
        {
            var next = new IVsHierarchy[1];
            // Projects are fetched one at a time until the enumerator returns something other than
            // S_OK or fetches nothing.
            while (enumerator.Next(1, next, out var fetched) == VSConstants.S_OK && fetched == 1)
            {
                projects.Add(next[0]);
            }
        }

        return projects;
    }

    private static string GetName(IVsHierarchy project)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        // The root item's name property is the project name; a failed call or a non-string value
        // gives null.
        return ErrorHandler.Succeeded(project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out var name)) ? name as string : null;
    }

    private static void AddFiles(IVsHierarchy hierarchy, uint itemId, string projectName, List<SolutionItemInfo> items)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        // Only items whose canonical name is an existing file are added, so folders add nothing
        // themselves, yet their children are still walked.
        if (itemId != VSConstants.VSITEMID_ROOT && ErrorHandler.Succeeded(hierarchy.GetCanonicalName(itemId, out var path)) && File.Exists(path))
        {
            items.Add(new SolutionItemInfo(path, projectName));
        }

        // Children are followed through first-child and next-sibling links until VSITEMID_NIL,
        // recursing into each one, so items in nested folders are reached.
        for (var child = GetItemId(hierarchy, itemId, __VSHPROPID.VSHPROPID_FirstChild);
             child != VSConstants.VSITEMID_NIL;
             child = GetItemId(hierarchy, child, __VSHPROPID.VSHPROPID_NextSibling))
        {
            AddFiles(hierarchy, child, projectName, items);
        }
    }

    private static uint GetItemId(IVsHierarchy hierarchy, uint itemId, __VSHPROPID property)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        if (ErrorHandler.Failed(hierarchy.GetProperty(itemId, (int)property, out var value)))
        {
            return VSConstants.VSITEMID_NIL;
        }

        // The item ID may come back boxed as int or uint. An int is reinterpreted bit for bit, so
        // -1 becomes VSITEMID_NIL (0xFFFFFFFF); any other type ends the walk.
        return value switch
        {
            int id => unchecked((uint)id),
            uint id => id,
            _ => VSConstants.VSITEMID_NIL,
        };
    }

    private static void AddMethodNames(INamespaceOrTypeSymbol symbol, ISet<string> names)
    {
        if (symbol is null)
        {
            return;
        }

        foreach (var member in symbol.GetMembers())
        {
            if (member is IMethodSymbol method)
            {
                var type = method.ContainingType;
                // A type in the global namespace gets an empty namespace, so its name starts with
                // a dot, as in ".Program.Main". A nested type uses only its own name, so Run in
                // Ns.Outer.Inner gives "Ns.Inner.Run".
                var ns = type.ContainingNamespace is { IsGlobalNamespace: false } containing ? containing.ToDisplayString() : string.Empty;
                // Overloads share one entry because the set drops duplicates.
                names.Add($"{ns}.{type.Name}.{method.Name}");
            }
            else if (member is INamespaceOrTypeSymbol child)
            {
                // Namespaces and types, nested types included, are walked recursively.
                AddMethodNames(child, names);
            }
        }
    }

    private static FrameworkElement FindElement(DependencyObject parent, string name)
    {
        if (parent is null)
        {
            return null;
        }

        // The visual tree is searched depth first. Each child's name is checked before its own
        // subtree, and the first match in that order is returned.
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement element && element.Name == name)
            {
                return element;
            }

            if (FindElement(child, name) is { } found)
            {
                return found;
            }
        }

        return null;
    }
}
