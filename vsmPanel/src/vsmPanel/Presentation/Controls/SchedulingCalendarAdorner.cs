/*
 * Draws a translucent orange selection band over a SchedulingCalendar during a drag, with an
 * optional text label at its top-left corner. Callers call BeginDragRect to fix the anchor point
 * and bounds, then DrawDragRect on each move, then EndDragRect. Each update after the start
 * invalidates the visual, and OnRender draws nothing while no drag is active. The band always
 * spans the full width of the bounds, so only its vertical extent follows the pointer.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using vsmPanel.Lib.Controls.Wpf;

namespace vsmPanel.Presentation.Controls;

public class SchedulingCalendarAdorner : Adorner
{
    private bool _isDragging;
    private Point _origin;
    private Point _position;
    private Rect _bounds;
    private string? _infoLabel;

    public SchedulingCalendarAdorner(SchedulingCalendar adornedElement) : base(adornedElement)
    {
    }

    /// <summary>
    /// Stores the anchor and clamping bounds only; nothing is redrawn until the first DrawDragRect.
    /// </summary>
    public void BeginDragRect(Point origin, Rect bounds)
    {
        _isDragging = true;
        _origin = origin;
        _bounds = bounds;
    }

    public void DrawDragRect(Point position, string infoLabel)
    {
        // Keeps the pointer inside the bounds, e.g. bounds Left 0, Right 200 with X 250 gives 200,
        // and X -10 gives 0.
        var clampedX = Math.Min(_bounds.Right, Math.Max(_bounds.Left, position.X));
        var clampedY = Math.Min(_bounds.Bottom, Math.Max(_bounds.Top, position.Y));

        _position = new Point(clampedX, clampedY);
        _infoLabel = infoLabel;
        InvalidateVisual();
    }

    public void EndDragRect()
    {
        _isDragging = false;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        if (!_isDragging) return;

        // function which clones the brush factory created brush and applies opacity to it
        Func<Brush, double, Brush> cloneBrush = (frozenBrush, opacity) =>
        {
            // Brushes.Orange and Brushes.White are frozen shared brushes, so their Opacity cannot
            // be set; a clone is changed instead and frozen again.
            Brush brush = frozenBrush.Clone();
            brush.Opacity = opacity;
            brush.Freeze();
            return brush;
        };

        // A Rect built from two points is normalized, so dragging upward above the origin still
        // gives a positive height; X and Width are then replaced by the bounds.
        var rectangle = new Rect(_origin, _position);
        rectangle.X = _bounds.Left;
        rectangle.Width = _bounds.Width;

        Brush drawBrush = cloneBrush(Brushes.Orange, 0.25);
        Pen drawPen = new Pen(Brushes.Orange, 1) { DashStyle = DashStyles.Solid };
        dc.DrawRectangle(drawBrush, drawPen, rectangle);

        if (_infoLabel != null)
        {
            Typeface typeface = new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
            // The label uses a fixed 8pt size and wraps at the band width, so it never runs past
            // the band horizontally.
            FormattedText infoLabelText = new FormattedText(_infoLabel, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection, typeface, WpfUtility.GetFontSize("8pt"), Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip)
            { MaxTextWidth = rectangle.Width };

            Rect labelRect = new Rect(rectangle.X, rectangle.Y, infoLabelText.Width, infoLabelText.Height);

            // An orange layer at 0.75 opacity followed by a white layer at 0.25 gives a lighter,
            // more opaque backing behind the text than the band itself.
            dc.DrawRectangle(cloneBrush(Brushes.Orange, 0.75), null, labelRect);
            dc.DrawRectangle(cloneBrush(Brushes.White, 0.25), null, labelRect);
            dc.DrawText(infoLabelText, rectangle.TopLeft);
        }
    }
}
