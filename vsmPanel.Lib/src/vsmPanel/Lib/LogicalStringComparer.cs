using System.Collections.Generic;
using vsmPanel.Lib.Interop;

namespace vsmPanel.Lib;

/// <summary>
/// Helper class supporting logical string comparisons as Microsoft
/// Explorer does.
/// </summary>
public class LogicalStringComparer : IComparer<string>
{
    /// <summary>
    /// Compares to strings using the Windows operating system
    /// logical string comparison algorithm.
    /// </summary>
    /// <param name="x">String 1.</param>
    /// <param name="y">String 2.</param>
    /// <returns>Comparison result.</returns>
    public int Compare(string x, string y)
    {
        // Calls the Windows shell comparison, so digit runs compare by numeric value ("file2"
        // sorts before "file10").
        return PInvoke.StrCmpLogicalW(x, y);
    }
}
