/*
 * SetText opens the clipboard, empties it and copies the text plus a trailing null character into
 * a movable global memory block. It then hands that block over in the Unicode text format and
 * closes the clipboard on every path. When opening or hand-over fails, a Win32Exception is thrown
 * with the recorded error code, which is why those imports set SetLastError.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Datadog.VisualStudio.Core.Services.Impl;

/// <summary>
/// Puts text on the Windows clipboard as Unicode text, through user32.
/// </summary>
public class ClipboardService : IClipboardService
{
    private const uint UnicodeText = 13;
    private const uint Moveable = 2;

    public void SetText(string text)
    {
        // This check sits outside the try, so a clipboard that never opened is not closed.
        if (!OpenClipboard(IntPtr.Zero))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        try
        {
            EmptyClipboard();
            // Null becomes empty text, leaving only the terminator. "hi" becomes three chars, and
            // at two bytes per UTF-16 char the allocation on the next line is 6 bytes.
            var chars = (text ?? string.Empty) + '\0';
            var memory = GlobalAlloc(Moveable, (UIntPtr)(chars.Length * 2));
            Marshal.Copy(chars.ToCharArray(), 0, GlobalLock(memory), chars.Length);
            GlobalUnlock(memory);

            // On success the clipboard owns the memory.
            if (SetClipboardData(UnicodeText, memory) == IntPtr.Zero)
            {
                GlobalFree(memory);
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
        finally
        {
            // Closing in finally releases the clipboard to other applications even when the copy
            // or the hand-over throws.
            CloseClipboard();
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool OpenClipboard(IntPtr owner);

    [DllImport("user32.dll")]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetClipboardData(uint format, IntPtr memory);

    [DllImport("user32.dll")]
    private static extern bool CloseClipboard();

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalAlloc(uint flags, UIntPtr bytes);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalLock(IntPtr memory);

    [DllImport("kernel32.dll")]
    private static extern bool GlobalUnlock(IntPtr memory);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalFree(IntPtr memory);
}
