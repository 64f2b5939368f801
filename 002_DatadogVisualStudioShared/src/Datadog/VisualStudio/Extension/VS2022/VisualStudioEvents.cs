/*
 * Subscribes on the UI thread to solution events, the running document table and the IntelliSense
 * stage status, and rebroadcasts the events it handles as messages through the default
 * WeakReferenceMessenger. Dispose undoes what AdviseAsync set up, using the cookies and the stage
 * object that AdviseAsync stored. Document events pass through Send, which first turns the
 * document cookie into a file path. The remaining sink methods return S_OK and do nothing.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OperationProgress;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Extension.VS2022;

/// <summary>
/// Turns Visual Studio's events into the extension's messages: the solution opened or closed; a
/// document shown (activated), saved or closed; IntelliSense starting or ending its work.
/// </summary>
internal sealed class VisualStudioEvents : IVsSolutionEvents, IVsRunningDocTableEvents, IDisposable
{
    private IVsSolution solution;
    private IVsRunningDocumentTable documents;
    private IVsOperationProgressStageStatus intellisense;
    /// <summary>
    /// Cookies returned by the advise calls; Dispose needs them to unadvise the same sinks.
    /// </summary>
    private uint solutionCookie;
    private uint documentsCookie;

    /// <summary>
    /// Must finish on the UI thread; a failed advise throws through ThrowOnFailure, and the
    /// subscriptions after it are not made.
    /// </summary>
    public async Task AdviseAsync(AsyncPackage package)
    {
        await package.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);
        solution = (IVsSolution)await package.GetServiceAsync(typeof(SVsSolution));
        ErrorHandler.ThrowOnFailure(solution.AdviseSolutionEvents(this, out solutionCookie));
        documents = (IVsRunningDocumentTable)await package.GetServiceAsync(typeof(SVsRunningDocumentTable));
        ErrorHandler.ThrowOnFailure(documents.AdviseRunningDocTableEvents(this, out documentsCookie));

        var progress = (IVsOperationProgressStatusService)await package.GetServiceAsync(typeof(SVsOperationProgressStatusService));
        // Null when the progress service or its IntelliSense stage is unavailable; in that case no
        // IntelliSense messages are sent.
        intellisense = progress?.GetStageStatus(CommonOperationProgressStageIds.Intellisense);
        if (intellisense != null)
        {
            intellisense.InProgressChanged += OnIntellisenseProgressChanged;
        }
    }

    /// <summary>
    /// The null checks let Dispose run after an AdviseAsync that never got that far.
    /// </summary>
    public void Dispose()
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        solution?.UnadviseSolutionEvents(solutionCookie);
        documents?.UnadviseRunningDocTableEvents(documentsCookie);
        if (intellisense != null)
        {
            intellisense.InProgressChanged -= OnIntellisenseProgressChanged;
        }
    }

    /// <summary>
    /// A new solution and an opened one send the same message, because fNewSolution is not looked
    /// at.
    /// </summary>
    public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
    {
        WeakReferenceMessenger.Default.Send(new SolutionChangedMessage(true));
        return VSConstants.S_OK;
    }

    public int OnAfterCloseSolution(object pUnkReserved)
    {
        WeakReferenceMessenger.Default.Send(new SolutionChangedMessage(false));
        return VSConstants.S_OK;
    }

    /// <summary>
    /// Sent on every show of a document window, not only the first, since fFirstShow is ignored.
    /// </summary>
    public int OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame) => Send(docCookie, file => new DocumentActivatedMessage(file));

    public int OnAfterSave(uint docCookie) => Send(docCookie, file => new DocumentSavedMessage(file));

    public int OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
    {
        // Closed is sent only when no read or edit locks remain; with one edit lock left, nothing
        // is sent.
        return dwReadLocksRemaining == 0 && dwEditLocksRemaining == 0 ? Send(docCookie, file => new DocumentClosedMessage(file)) : VSConstants.S_OK;
    }

    public int OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining) => VSConstants.S_OK;

    public int OnAfterAttributeChange(uint docCookie, uint grfAttribs) => VSConstants.S_OK;

    public int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame) => VSConstants.S_OK;

    public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded) => VSConstants.S_OK;

    public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel) => VSConstants.S_OK;

    public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved) => VSConstants.S_OK;

    public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy) => VSConstants.S_OK;

    public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel) => VSConstants.S_OK;

    public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy) => VSConstants.S_OK;

    public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel) => VSConstants.S_OK;

    public int OnBeforeCloseSolution(object pUnkReserved) => VSConstants.S_OK;

    /// <summary>
    /// Forwards only whether IntelliSense is now in progress.
    /// </summary>
    private static void OnIntellisenseProgressChanged(object sender, OperationProgressStatusChangedEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new IntellisenseProgressChangedMessage(e.Status.IsInProgress));
    }

    /// <summary>
    /// Sends the message for a document that is a file; other documents (projects, the solution)
    /// are passed over.
    /// </summary>
    private int Send<TMessage>(uint docCookie, Func<string, TMessage> message)
        where TMessage : class
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        // A stale cookie, a table without IVsRunningDocumentTable4, or a moniker with no file on
        // disk sends nothing, and the message is built only after these checks pass.
        if (documents is IVsRunningDocumentTable4 table && table.IsCookieValid(docCookie)
            && table.GetDocumentMoniker(docCookie) is { } file && System.IO.File.Exists(file))
        {
            WeakReferenceMessenger.Default.Send(message(file));
        }

        return VSConstants.S_OK;
    }
}
