using System.Collections.Generic;

namespace vsmPanel.Dom;

/// <summary>
/// A list of values that a page item hands out as one property value. Each read builds a new list,
/// so equality stays by reference and a new list always counts as a change.
/// </summary>
public class CloneableValueList<T> : List<T>
{
    public CloneableValueList()
    {
    }

    public CloneableValueList(IEnumerable<T> values) : base(values)
    {
    }
}
