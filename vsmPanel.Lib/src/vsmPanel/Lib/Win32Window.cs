using System;

namespace vsmPanel.Lib;

/// <summary>
/// Wraps a native window handle, for example of a WPF window, so it can be passed as the owner
/// of a Windows Forms dialog.
/// </summary>
public class Win32Window : System.Windows.Forms.IWin32Window
{
    public Win32Window(IntPtr handle)
    {
        Handle = handle;
    }

    public IntPtr Handle { get; }
}
