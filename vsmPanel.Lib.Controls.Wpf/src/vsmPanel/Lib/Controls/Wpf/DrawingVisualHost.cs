/*
 * Hosts one DrawingVisual as this element's visual and logical child, so the visual is rendered as
 * part of the element tree. Setting VisualChild first detaches any previous visual from both trees
 * and then attaches the new one. GetVisualChild returns it for every index.
 */
namespace vsmPanel.Lib.Controls.Wpf;

using System.Windows;
using System.Windows.Media;
public class DrawingVisualHost : FrameworkElement {
	#region Constructors

	public DrawingVisualHost() {
	}

	public DrawingVisualHost(DrawingVisual visual)
		: this() {
		this.VisualChild = visual;
	}

	#endregion // Constructors

	#region VisualChild

	public DrawingVisual VisualChild {
		set {
			// Do we need to remove an old child for us?
			if (_visual != null) {
				RemoveLogicalChild(_visual);
				RemoveVisualChild(_visual);
			}

			_visual = value;
			AddVisualChild(_visual);
			AddLogicalChild(_visual);
		}
		get {
			return _visual;
		}
	}

	#endregion // VisualChild

	#region Visual children management

	protected override Visual GetVisualChild(int index) {
		return VisualChild;
	}

	protected override int VisualChildrenCount {
		get { return 1; }
	}

	#endregion // Visual children management

	#region Data

	DrawingVisual _visual;

	#endregion // Data
}
