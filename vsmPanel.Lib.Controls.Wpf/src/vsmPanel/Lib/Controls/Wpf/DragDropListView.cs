namespace vsmPanel.Lib.Controls.Wpf;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
/// <summary>
/// ListView that uses DragDropListViewItem as its item container.
/// Allows multiple selections to be dragged around.
/// </summary>
public class DragDropListView : ListView {
	#region GetContainerForItemOverride

	/// <summary>
	/// Every generated container is a DragDropListViewItem, which moves selection of already
	/// selected items to mouse up.
	/// </summary>
	protected override DependencyObject GetContainerForItemOverride() {
		return new DragDropListViewItem();
	}

	#endregion // GetContainerForItemOverride

	#region OnMouseLeftButtonDown

	protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
		base.OnMouseLeftButtonDown(e);
		if (e.OriginalSource is DependencyObject dependencyObject) {
			// A click that is not on one of this list's own items clears the selection, unless
			// Ctrl or Shift is held.
			if (GetListViewItemFromVisual(dependencyObject) == null) {
				if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0) {
					this.SelectedIndex = -1; // Deselect all
				}
			}
		}
	}

	#endregion // OnMouseLeftButtonDown
	#region GetListViewItemFromVisual

	public ListViewItem GetListViewItemFromVisual(DependencyObject visual) {
		// Walks up from the hit visual and stops at this list.
		while (visual != null && visual != this) {
			if (visual is ListViewItem) {
				ListViewItem listViewItem = (ListViewItem)visual;
				if (IsContainedListViewItem(listViewItem)) {
					return listViewItem;
				}
			}

			visual = VisualTreeHelper.GetParent(visual);
		}
		return null;
	}

	bool IsContainedListViewItem(ListViewItem item) {
		DependencyObject parent = item;
		// Only the nearest ListView ancestor counts, so items of a ListView nested inside this one
		// are not treated as ours.
		while ((parent = VisualTreeHelper.GetParent(parent)) != null) {
			if (parent is ListView) {
				return parent == this;
			}
		}

		return false;
	}

	#endregion // GetListViewItemFromVisual
}

/// <summary>
/// Used by the DragDropListView and works around a bug in the ListViewItem class
/// inside the WPF americanization framework.  Base logic occurs in Mouse Down
/// instead of Mouse Up - which breaks multiple selection drag & drop.
///
/// The last selection in a set of multiple selections happens in the Mouse
/// Down event. What ends up happening is that all items are deselected until
/// the last item remains.
///
/// This corrects the situation to make the selection happen in the MouseUp rather
/// than the MouseDown.
/// </summary>
public class DragDropListViewItem : ListViewItem {
	#region Overloads

	protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
		// If it's already selected, don't handle the event
		// This is the actual fix right here.
		if (this.IsSelected == true) {
			_isClicked = false;
		} else {
			// An unselected item is selected on mouse down as usual. A selected one waits for
			// mouse up, so a drag keeps the whole selection.
			base.OnMouseLeftButtonDown(e);
			_isClicked = true;
		}
		e.Handled = true;
	}

	protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
		if (!_isClicked) {
			// Base mouse-down selection logic is replayed on mouse up for an item that was already
			// selected.
			base.OnMouseLeftButtonDown(e);
		}
		_isClicked = false;
		e.Handled = true;
	}

	#endregion // Overloads

	#region Data

	bool _isClicked = false;

	#endregion // Data
}
