using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace vsmPanel.Lib.Controls.Wpf;

/// <summary>
/// Draws a half-transparent image of the dragged element over the adorned element, at its
/// top-left corner. It takes no mouse input, so the drop target under the pointer stays reachable.
/// </summary>
internal class DragAdorner : Adorner
{
    private readonly VisualBrush _image;
    private readonly Size _size;

    internal DragAdorner(UIElement adornedElement, UIElement draggedElement)
        : base(adornedElement)
    {
        _image = new VisualBrush(draggedElement) { Opacity = 0.5 };
        _size = draggedElement.RenderSize;
        IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.DrawRectangle(_image, null, new Rect(_size));
    }
}
