/*
 * Bundles the DateButton a drag starts from, the object being dragged and the adorner drawn for it
 * into one value.
 */
using System.Windows;

namespace vsmPanel.Lib.Controls.Wpf;

internal struct DragData
{
    internal DateButton? Parent;

    internal object Data;

    internal DragAdorner? Adorner;

    internal DragData(DateButton parent, object data, DragAdorner adorner)
    {
        Parent = parent;
        Data = data;
        Adorner = adorner;
    }
}
