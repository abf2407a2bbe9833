using System;
using System.Collections.Generic;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Compares strings such as file extensions without regard to case (".MP4" matches ".mp4").
/// </summary>
public sealed class CaseInsensitiveStringComparer : IEqualityComparer<string>
{
    public bool Equals(string x, string y) => StringComparer.OrdinalIgnoreCase.Equals(x, y);

    public int GetHashCode(string obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
}
