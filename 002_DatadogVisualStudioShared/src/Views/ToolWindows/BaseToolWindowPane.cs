using Community.VisualStudio.Toolkit;
using Datadog.VisualStudio.Core.Views;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Datadog.VisualStudio.Shared.Views.ToolWindows;

/// <summary>
/// Pane of the package's tool windows. It listens to its window frame, so content that implements
/// IToolWindowPane hears when the window is shown and hidden.
/// </summary>
public class BaseToolWindowPane : ToolkitToolWindowPane, IVsWindowFrameNotify3
{
    public override void OnToolWindowCreated()
    {
        base.OnToolWindowCreated();
        ThreadHelper.ThrowIfNotOnUIThread();
        ((IVsWindowFrame)Frame).SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, this);
    }

    public int OnShow(int fShow)
    {
        if (Content is IToolWindowPane pane)
        {
            if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinShown)
            {
                pane.OnShow();
            }
            else if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinHidden)
            {
                pane.OnHide();
            }
        }

        return VSConstants.S_OK;
    }

    public int OnMove(int x, int y, int w, int h) => VSConstants.S_OK;

    public int OnSize(int x, int y, int w, int h) => VSConstants.S_OK;

    public int OnDockableChange(int fDockable, int x, int y, int w, int h) => VSConstants.S_OK;

    int IVsWindowFrameNotify3.OnClose(ref uint pgrfSaveOptions) => VSConstants.S_OK;
}
