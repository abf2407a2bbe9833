/*
 * Holds one pending change as plain data: a target, its current and new source names, and whether
 * that target is locked.
 */
using System.Runtime.CompilerServices;

using vsmPanel.Data;
using vsmPanel.Core;

namespace vsmPanel.Presentation.WindowsForms;

public struct ChangeConfirmationItem
{
    public string TargentName;
    public string CurrentSourceName;
    public string NewSourceName;
    public bool IsTargetLocked;
    /// <summary>
    /// Stores each argument as given, with no checks, so null names pass straight through.
    /// </summary>
    public ChangeConfirmationItem( string targentName, string currentSourceName, string newSourceName, bool isTargetLocked )
    {
        TargentName=targentName;
        CurrentSourceName=currentSourceName;
        NewSourceName=newSourceName;
        IsTargetLocked=isTargetLocked;
    }
}
