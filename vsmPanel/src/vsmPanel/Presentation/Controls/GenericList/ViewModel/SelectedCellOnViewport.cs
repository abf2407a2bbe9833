/*
 * Records a selected cell by row index, column index and an optional on-screen rectangle, with
 * value equality over all three. The rectangle is an observable property so a view can follow it.
 * GenericListViewModel reads RowIndex as a position in its sorted row keys, and ColumnIndex as a
 * column's display Index.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel;

public partial class SelectedCellOnViewport : ObservableObject, IEquatable<SelectedCellOnViewport>
{
    [ObservableProperty]
    private Rect? _positionOnViewport;

    public SelectedCellOnViewport(Rect? position, int rowIndex, int columnIndex)
    {
        _positionOnViewport = position;
        RowIndex = rowIndex;
        ColumnIndex = columnIndex;
    }

    public int ColumnIndex { get; }
    public int RowIndex { get; }

    public bool Equals(SelectedCellOnViewport other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Two empty positions compare equal; the position can change after construction, and so
        // can the hash code built from it.
        return Nullable.Equals(PositionOnViewport, other.PositionOnViewport)
            && ColumnIndex == other.ColumnIndex
            && RowIndex == other.RowIndex;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        // Requires the exact same runtime type, so a derived instance never equals a base one.
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return Equals((SelectedCellOnViewport)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(PositionOnViewport, ColumnIndex, RowIndex);
    }

    public static bool operator ==(SelectedCellOnViewport left, SelectedCellOnViewport right)
    {
        // object.Equals treats two nulls as equal and a single null as unequal before calling
        // Equals.
        return object.Equals(left, right);
    }
    public static bool operator !=(SelectedCellOnViewport left, SelectedCellOnViewport right)
    {
        return !object.Equals(left, right);
    }
}
