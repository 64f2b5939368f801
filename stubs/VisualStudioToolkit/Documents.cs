// Stand-in for the Community.VisualStudio.Toolkit document types: open documents found and opened through the
// Visual Studio SDK's shell utilities, with the editor's WPF text view behind each window frame.
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Community.VisualStudio.Toolkit;

public sealed class DocumentService
{
    public async Task<bool> IsOpenAsync(string file)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        return VsShellUtilities.IsDocumentOpen(ServiceProvider.GlobalProvider, file, Guid.Empty, out _, out _, out _);
    }

    /// <summary>The view of a document that is already open; null when it is not.</summary>
    public async Task<DocumentView> GetDocumentViewAsync(string file)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        return VsShellUtilities.IsDocumentOpen(ServiceProvider.GlobalProvider, file, Guid.Empty, out _, out _, out var frame)
            ? new DocumentView(frame)
            : null;
    }

    /// <summary>Opens the file in its primary editor and shows it; null when it cannot be opened.</summary>
    public async Task<DocumentView> OpenAsync(string file)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        VsShellUtilities.OpenDocument(ServiceProvider.GlobalProvider, file, VSConstants.LOGVIEWID.Primary_guid, out _, out _, out var frame);
        if (frame is null)
        {
            return null;
        }

        ErrorHandler.ThrowOnFailure(frame.Show());
        return new DocumentView(frame);
    }
}

public sealed class DocumentView
{
    // The editor's IVsUserData key for the IWpfTextViewHost behind a legacy text view.
    private static readonly Guid WpfTextViewHostKey = new("8C40265E-9FDB-4F54-A0FD-EBB72B7D0476");

    internal DocumentView(IVsWindowFrame windowFrame)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        var key = WpfTextViewHostKey;
        if (VsShellUtilities.GetTextView(windowFrame) is IVsUserData userData
            && ErrorHandler.Succeeded(userData.GetData(ref key, out var host)))
        {
            TextView = (host as IWpfTextViewHost)?.TextView;
        }
    }

    /// <summary>Null when the document is not shown in a text editor.</summary>
    public IWpfTextView TextView { get; }

    public ITextBuffer TextBuffer => TextView?.TextBuffer;
}
