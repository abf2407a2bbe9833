/*
 * Managed mirrors of Win32 structures, flag sets, enums and a hook callback signature, for use
 * with platform invoke to mixer, token privilege, layered window, mouse tracking, console handle
 * and credential prompt functions. Field order, types and marshaling attributes decide the native
 * layout, so they must match the native definitions.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace vsmPanel.Lib.Interop;

public struct LOGBRUSH
{
    public uint lbStyle;
    public uint lbColor;
    public uint lbHatch;
}

public struct LUID
{
    public uint LowPart;
    public int HighPart;
}

public struct MIXERCONTROL
{
    public int cbStruct;
    public int dwControlID;
    public int dwControlType;
    public int fdwControl;
    public int cMultipleItems;
    /// <summary>
    /// Marshaled as an inline buffer of 16 characters rather than a string pointer, so the struct
    /// size depends on the character set.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string szShortName;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string szName;
    public int lMinimum;
    public int lMaximum;
    [MarshalAs(UnmanagedType.U4)]
    public int reserved;
}

/// <summary>
/// Fields sit at fixed byte offsets instead of sequential layout, which lets two fields share
/// offset 12.
/// </summary>
[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Auto)]
public struct MIXERCONTROLDETAILS
{
    [FieldOffset(0)]
    public int cbStruct;
    [FieldOffset(4)]
    public int dwControlID;
    [FieldOffset(8)]
    public int cChannels;
    /// <summary>
    /// hwndOwner and cMultipleItems overlap as a union; only the one the call uses should be set.
    /// </summary>
    [FieldOffset(12)]
    public IntPtr hwndOwner;
    [FieldOffset(12)]
    public int cMultipleItems;
    [FieldOffset(16)]
    public int cbDetails;
    [FieldOffset(20)]
    public IntPtr paDetails;
}

public struct MIXERLINE
{
    public int cbStruct;
    public int dwDestination;
    public int dwSource;
    public int dwLineID;
    public int fdwLine;
    public IntPtr dwUser;
    public int dwComponentType;
    public int cChannels;
    public int cConnections;
    public int cControls;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string szShortName;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string szName;
    /// <summary>
    /// Embedded inline, so its fields follow szName directly in the native layout.
    /// </summary>
    public MIXERLINETARGET Target;
}

/// <summary>
/// The Target member of MIXERLINE: the device the line belongs to.
/// </summary>
public struct MIXERLINETARGET
{
    public int dwType;
    public int dwDeviceID;
    public short wMid;
    public short wPid;
    public int vDriverVersion;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string szPname;
}

public struct MOUSEHOOKSTRUCTEX
{
    public POINT pt;
    public int hwnd;
    public int wHitTestCode;
    public int dwExtraInfo;
    public uint mouseData;
}

public struct POINT
{
    public int x;
    public int y;
}

public struct RECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

public struct SIZE
{
    public int cx;
    public int cy;
}

public struct TOKEN_PRIVILEGES
{
    public uint PrivilegeCount;
    /// <summary>
    /// Only one LUID and attribute pair is held inline, so PrivilegeCount describes a single
    /// privilege.
    /// </summary>
    public LUID Luid;
    public ETokenPrivilegeAttribute Attributes;
}

public struct TRACKMOUSEEVENTS
{
    /// <summary>
    /// Native convention expects the struct's own byte size here before the call.
    /// </summary>
    public uint cbSize;
    public uint dwFlags;
    public IntPtr hWnd;
    public uint dwHoverTime;
}

[Flags]
public enum ETokenPrivilegeAttribute : uint
{
    SE_PRIVILEGE_ENABLED_BY_DEFAULT = 1U,
    SE_PRIVILEGE_ENABLED = 2U,
    SE_PRIVILEGE_REMOVED = 4U,
    /// <summary>
    /// Value 2147483648 is 0x80000000, the highest bit, which is why the enum is based on uint.
    /// </summary>
    SE_PRIVILEGE_USED_FOR_ACCESS = 2147483648U
}

[Flags]
public enum ETrackerEventFlags : uint
{
    TME_HOVER = 1U,
    TME_LEAVE = 2U,
    TME_QUERY = 1073741824U,
    TME_CANCEL = 2147483648U
}

[Flags]
public enum EUpdateLayeredWindowsFlags : int
{
    ULW_COLORKEY = 1,
    ULW_ALPHA = 2,
    ULW_OPAQUE = 4
}

/// <summary>
/// Callback signature for a Windows hook; a delegate passed to native code must stay referenced, or
/// the garbage collector may collect it.
/// </summary>
public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

public enum ImpersonationLevel
{
    SecurityAnonymous,
    SecurityIdentification,
    SecurityImpersonation,
    SecurityDelegation
}

public enum LogonType
{
    LOGON32_LOGON_INTERACTIVE = 2
}

public enum LogonProvider
{
    LOGON32_PROVIDER_DEFAULT,
    LOGON32_PROVIDER_WINNT35,
    LOGON32_PROVIDER_WINNT40,
    LOGON32_PROVIDER_WINNT50
}

public enum EStdHandle
{
    /// <summary>
    /// Negative values are the identifiers Windows defines for the standard handles.
    /// </summary>
    STD_INPUT_HANDLE = -10,
    STD_OUTPUT_HANDLE = -11,
    STD_ERROR_HANDLE = -12
}

public enum TokenElevationType
{
    /// <summary>
    /// Explicit start at 1 makes Full 2 and Limited 3, matching the native values.
    /// </summary>
    Default = 1,
    Full,
    Limited
}

/// <summary>
/// The kind of information GetTokenInformation returns.
/// </summary>
public enum TokenInformationClass
{
    TokenElevationType = 18
}

public enum VirtualKeyMapType : uint
{
    MapVkToVsc = 0U,
    MAPVK_VSC_TO_VK = 1U,
    MAPVK_VK_TO_CHAR = 2U,
    MAPVK_VSC_TO_VK_EX = 3U
}

/// <summary>
/// Unicode charset marshals both strings as UTF-16 pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct CREDUI_INFO
{
    public int cbSize;
    public IntPtr hwndParent;
    public string pszMessageText;
    public string pszCaptionText;
    public IntPtr hbmBanner;
}

[Flags]
public enum CREDUI_FLAGS
{
    INCORRECT_PASSWORD = 0x1,
    DO_NOT_PERSIST = 0x2,
    REQUEST_ADMINISTRATOR = 0x4
}

public enum CredUIReturnCodes
{
    /// <summary>
    /// ERROR_CANCELLED (1223) is returned when the user dismisses the prompt.
    /// </summary>
    NO_ERROR = 0,
    ERROR_CANCELLED = 1223
}
