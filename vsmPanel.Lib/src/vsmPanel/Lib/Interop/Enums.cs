/*
 * Win32 constants mirrored as enums for platform invoke, each with a base type matching the native
 * parameter it fills. The enums marked Flags are bit masks meant to be combined, and the others
 * are single choices.
 */
using System;


namespace vsmPanel.Lib.Interop;

/// <summary>
/// Byte-sized because the BLENDFUNCTION fields it fills are bytes.
/// </summary>
public enum EAlphaFlags : byte
{
    AC_SRC_OVER = 0,
    AC_SRC_ALPHA = 1,
}

[Flags]
public enum AuthenticationForWindowsCredentialsFlags : int
{
    CRED_PACK_PROTECTED_CREDENTIALS = 0x1,
    CRED_PACK_WOW_BUFFER = 0x2,
    CRED_PACK_GENERIC_CREDENTIALS = 0x4,
}

public enum ECombineFlags : int
{
    RGN_AND = 1,
    RGN_OR = 2,
    RGN_XOR = 3,
    RGN_DIFF = 4,
    RGN_COPY = 5
}

/// <summary>
/// Resource identifiers of the system cursors, passed in place of a cursor name.
/// </summary>
public enum ECursors : uint
{
    IDC_ARROW = 32512U,
    IDC_IBEAM = 32513U,
    IDC_WAIT = 32514U,
    IDC_CROSS = 32515U,
    IDC_UPARROW = 32516U,
    IDC_SIZE = 32640U,
    IDC_ICON = 32641U,
    IDC_SIZENWSE = 32642U,
    IDC_SIZENESW = 32643U,
    IDC_SIZEWE = 32644U,
    IDC_SIZENS = 32645U,
    IDC_SIZEALL = 32646U,
    IDC_NO = 32648U,
    IDC_HAND = 32649U,
    IDC_APPSTARTING = 32650U,
    IDC_HELP = 32651U,
}

public enum ECreationDisposition : uint
{
    New = 1,
    CreateAlways = 2,
    OpenExisting = 3,
    OpenAlways = 4,
    TruncateExisting = 5
}

[Flags]
public enum EFileAccess : uint
{
    /// <summary>
    /// The generic rights sit in the top bits: GenericRead | GenericWrite is 0xC0000000, which the
    /// unsigned base type holds as a positive value.
    /// </summary>
    GenericRead = 0x80000000,
    GenericWrite = 0x40000000,
    GenericExecute = 0x20000000,
    GenericAll = 0x10000000
}

[Flags]
public enum EFileMapAccess : uint
{
    FILE_MAP_COPY = 0x0001,
    FILE_MAP_WRITE = 0x0002,
    FILE_MAP_READ = 0x0004,
    /// <summary>
    /// Contains the copy, write and read bits (0x1f covers 0x1, 0x2 and 0x4), so a HasFlag test for
    /// any of them succeeds on this value.
    /// </summary>
    FILE_MAP_ALL_ACCESS = 0x000f001f,
    FILE_MAP_EXECUTE = 0x0020
}


[Flags]
public enum EFileShare : uint
{
    /// <summary>
    /// Zero member, so HasFlag(None) is true for every value.
    /// </summary>
    None = 0x00000000,
    Read = 0x00000001,
    Write = 0x00000002,
    Delete = 0x00000004
}

public enum EHatchStyle : int
{
    HS_HORIZONTAL = 0,
    HS_VERTICAL = 1,
    HS_FDIAGONAL = 2,
    HS_BDIAGONAL = 3,
    HS_CROSS = 4,
    HS_DIAGCROSS = 5
}

public enum EHook : int
{
    WH_MOUSE = 7,
}

public enum EMouseActivateFlags : int
{
    MA_ACTIVATE = 1,
    MA_ACTIVATEANDEAT = 2,
    MA_NOACTIVATE = 3,
    MA_NOACTIVATEANDEAT = 4
}

[Flags]
public enum EPageProtection : uint
{
    NoAccess = 0x01,
    Readonly = 0x02,
    ReadWrite = 0x04,
    WriteCopy = 0x08,
    Execute = 0x10,
    ExecuteRead = 0x20,
    ExecuteReadWrite = 0x40,
    ExecuteWriteCopy = 0x80,
    /// <summary>
    /// Guard, NoCache and WriteCombine modify a base protection: ReadWrite | Guard is 0x104.
    /// </summary>
    Guard = 0x100,
    NoCache = 0x200,
    WriteCombine = 0x400,
}

public enum EPeekMessageFlags : int
{
    PM_NOREMOVE = 0,
    PM_REMOVE = 1,
    PM_NOYIELD = 2
}

public enum ESetWindowPosZ : int
{
    /// <summary>
    /// Special insert-after handle values. -1 and -2 must be converted to IntPtr to be passed as a
    /// window handle.
    /// </summary>
    HWND_TOP = 0,
    HWND_BOTTOM = 1,
    HWND_TOPMOST = -1,
    HWND_NOTOPMOST = -2
}

/// <summary>
/// The nCmdShow values of ShowWindow.
/// </summary>
public enum EShowWindowStyle : int
{
    SW_HIDE = 0,
    SW_RESTORE = 9
}
