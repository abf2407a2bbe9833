/*
 * Declares the native Windows functions the program calls, each bound directly to its export.
 * Handles and buffers these functions hand back are released with the matching function declared
 * here: CloseHandle for logon tokens, DeleteObject for GDI objects and CoTaskMemFree for
 * credential buffers. The winmm timer functions are private and wrapped, so they can also be
 * called off Windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace vsmPanel.Lib.Interop;

/// <summary>
/// The native Windows functions the program calls.
/// </summary>
public static class PInvoke
{
    /// <summary>
    /// Compares digit runs inside the strings by numeric value, so "item2" sorts before "item10";
    /// the result is negative, zero or positive.
    /// </summary>
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    public static extern int StrCmpLogicalW(string psz1, string psz2);

    /// <summary>
    /// With IntPtr.Zero as the module, this fills lpFilename with the path of the running
    /// executable and returns the number of characters copied; a result equal to nSize means the
    /// path was cut to fit.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern uint GetModuleFileName(IntPtr hModule, StringBuilder lpFilename, int nSize);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr hObject);

    /// <summary>
    /// Returns IntPtr.Zero when no top-level window matches; a null argument matches any class or
    /// any title.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, EShowWindowStyle nCmdShow);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool SetCursorPos(int x, int y);

    /// <summary>
    /// lpKeyState must hold 256 bytes, one per virtual key; ToUnicode reads the same array to apply
    /// Shift and the other modifiers.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool GetKeyboardState(byte[] lpKeyState);

    [DllImport("user32.dll")]
    public static extern uint MapVirtualKey(uint uCode, VirtualKeyMapType uMapType);

    /// <summary>
    /// Returns the number of characters written to pwszBuff, 0 when the key produces none, and a
    /// negative value for a dead key.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
        [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);

    [DllImport("ole32.dll")]
    public static extern void CoTaskMemFree(IntPtr pv);

    [DllImport("winmm.dll")]
    private static extern uint timeBeginPeriod(uint uPeriod);

    [DllImport("winmm.dll")]
    private static extern uint timeEndPeriod(uint uPeriod);

    [DllImport("winmm.dll")]
    private static extern uint timeGetTime();

    // The multimedia timer exists on Windows only; elsewhere the system tick count, which also
    // counts milliseconds since start-up, stands in for it and the period needs no setting.
    public static uint TimeBeginPeriod(uint uPeriod) => OperatingSystem.IsWindows() ? timeBeginPeriod(uPeriod) : 0;

    /// <summary>
    /// Must be given the same period as the TimeBeginPeriod call it ends.
    /// </summary>
    public static uint TimeEndPeriod(uint uPeriod) => OperatingSystem.IsWindows() ? timeEndPeriod(uPeriod) : 0;

    /// <summary>
    /// Environment.TickCount turns negative after about 24.9 days; the cast to uint keeps the bits,
    /// so -1 becomes 4294967295 and the count wraps at 2^32 ms, as timeGetTime does.
    /// </summary>
    public static uint TimeGetTime() => OperatingSystem.IsWindows() ? timeGetTime() : (uint)Environment.TickCount;

    /// <summary>
    /// On success, phToken receives a token handle that must be closed with CloseHandle.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
        int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

    /// <summary>
    /// Called with a zero length, it fails and puts the needed size in returnLength, which then
    /// sizes the buffer for a second call.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass,
        IntPtr tokenInformation, int tokenInformationLength, ref int returnLength);

    [DllImport("credui.dll", CharSet = CharSet.Unicode)]
    public static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO creditUR, string targetName,
        IntPtr reserved1, int iError, StringBuilder userName, int maxUserName, StringBuilder password,
        int maxPassword, [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, CREDUI_FLAGS flags);

    /// <summary>
    /// Returns 0 on success; the buffer in refOutAuthBuffer is then read with
    /// CredUnPackAuthenticationBuffer and freed with CoTaskMemFree.
    /// </summary>
    [DllImport("credui.dll", CharSet = CharSet.Unicode)]
    public static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO notUsedHere, int authError,
        ref uint authPackage, IntPtr inAuthBuffer, uint inAuthBufferSize, ref IntPtr refOutAuthBuffer,
        ref uint refOutAuthBufferSize, [MarshalAs(UnmanagedType.Bool)] ref bool fSave, int flags);

    /// <summary>
    /// Each count goes in as the capacity of its StringBuilder; if one is too small, the call
    /// returns false.
    /// </summary>
    [DllImport("credui.dll", CharSet = CharSet.Unicode)]
    public static extern bool CredUnPackAuthenticationBuffer(int dwFlags, IntPtr pAuthBuffer, uint cbAuthBuffer,
        StringBuilder pszUserName, ref int pcchMaxUserName, StringBuilder pszDomainName, ref int pcchMaxDomainame,
        StringBuilder pszPassword, ref int pcchMaxPassword);
}
