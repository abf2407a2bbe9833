/*
 * Draws a translucent highlight over an element: a horizontal band, a vertical band, or both
 * crossing at one grid cell. Update stores the cell's top-left coordinates and requests a redraw.
 * Invalidate resets both coordinates to -1, which means nothing is highlighted. OnRender picks the
 * shape from which coordinates are negative, and each band is XpointSize wide and spans the full
 * width or height.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls;

internal class XpointHighlightingAdorner : System.Windows.Documents.Adorner
{
    private readonly int XpointSize;
    private readonly SolidColorBrush HighlightBrush;
    private int _x;
    private int _y;

    public XpointHighlightingAdorner(UIElement adornedElement, int xPointSize) : base(adornedElement)
    {
        XpointSize = xPointSize;
        // The system highlight colour's red, green and blue are used with 50 as the ARGB alpha, so
        // the content underneath stays visible.
        HighlightBrush = new SolidColorBrush { Color = ColorArgb.FromArgb(50, SystemColors.HighlightColor.R, SystemColors.HighlightColor.G, SystemColors.HighlightColor.B).ToColor() };
        _x = -1;
        _y = -1;
        // The adorner never takes mouse input, so clicks reach the adorned element.
        IsHitTestVisible = false;
    }

    public void Update(int x, int y)
    {
        _x = x;
        _y = y;
        InvalidateVisual();
    }

    public void Invalidate()
    {
        _x = -1;
        _y = -1;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        double width = AdornedElement.RenderSize.Width;
        double height = AdornedElement.RenderSize.Height;
        // When both coordinates are -1, only a transparent rectangle is drawn, so nothing visible
        // appears.
        if (_x < 0 && _y < 0) {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));
            return;
        }
        StreamGeometry streamGeometry = new();
        // Far edges of the highlighted cell. With XpointSize 20 and _x 40, columnRight is 60, so the
        // column band spans 40 to 60.
        int rowBottom = _y + XpointSize;
        int columnRight = _x + XpointSize;
        // Both bands are traced as one closed twelve-point outline shaped like a plus sign, so the
        // cell where they cross is filled once and not at double opacity.
        if (_x >= 0 && _y >= 0) {
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open()) {
                streamGeometryContext.BeginFigure(new Point(0.0, _y), true, true);
                streamGeometryContext.LineTo(new Point(_x, _y), false, false);
                streamGeometryContext.LineTo(new Point(_x, 0.0), false, false);
                streamGeometryContext.LineTo(new Point(columnRight, 0.0), false, false);
                streamGeometryContext.LineTo(new Point(columnRight, _y), false, false);
                streamGeometryContext.LineTo(new Point(width, _y), false, false);
                streamGeometryContext.LineTo(new Point(width, rowBottom), false, false);
                streamGeometryContext.LineTo(new Point(columnRight, rowBottom), false, false);
                streamGeometryContext.LineTo(new Point(columnRight, height), false, false);
                streamGeometryContext.LineTo(new Point(_x, height), false, false);
                streamGeometryContext.LineTo(new Point(_x, rowBottom), false, false);
                streamGeometryContext.LineTo(new Point(0.0, rowBottom), false, false);
            }
            // Freezing makes the geometry immutable before it is handed to the drawing context.
            streamGeometry.Freeze();
            dc.DrawGeometry(HighlightBrush, null, streamGeometry);
            return;
        }
        // Only _y is valid here, so only the row band from _y to rowBottom is drawn across the
        // full width.
        if (_x < 0) {
            using (StreamGeometryContext streamGeometryContext2 = streamGeometry.Open()) {
                streamGeometryContext2.BeginFigure(new Point(0.0, _y), true, true);
                streamGeometryContext2.LineTo(new Point(width, _y), false, false);
                streamGeometryContext2.LineTo(new Point(width, rowBottom), false, false);
                streamGeometryContext2.LineTo(new Point(0.0, rowBottom), false, false);
            }
            streamGeometry.Freeze();
            dc.DrawGeometry(HighlightBrush, null, streamGeometry);
        }
        else {
            if (_y >= 0)
                return;
            // Only _x is valid, so only the column band from _x to columnRight is drawn down the
            // full height.
            using (StreamGeometryContext streamGeometryContext3 = streamGeometry.Open()) {
                streamGeometryContext3.BeginFigure(new Point(_x, 0.0), true, true);
                streamGeometryContext3.LineTo(new Point(columnRight, 0.0), false, false);
                streamGeometryContext3.LineTo(new Point(columnRight, height), false, false);
                streamGeometryContext3.LineTo(new Point(_x, height), false, false);
            }
            streamGeometry.Freeze();
            dc.DrawGeometry(HighlightBrush, null, streamGeometry);
        }
    }
}
