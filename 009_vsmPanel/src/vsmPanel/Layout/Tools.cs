namespace vsmPanel.Layout;

using System;
using Microsoft.FSharp.Core;

static class Tools
{
    /// <summary>
    /// Returns Some when the strings match, ignoring case, and None otherwise, so it can serve as
    /// an F# partial active pattern.
    /// </summary>
    internal static FSharpOption<Unit> EqualsIgnoreCase(string str, string arg)
    {
        // Use ordinal case-insensitive comparison for string matching.
        if (string.Compare(str, arg, StringComparison.OrdinalIgnoreCase) == 0)
        {
            return FSharpOption<Unit>.Some(null);
        }
        // In F#, a null FSharpOption is None.
        return null;
    }
}
