/*
 * Draws one FormattedText string onto a canvas, using the font, color and alignment that TextView
 * pushes in. Every setter and Redraw calls InvalidateVisual, so WPF runs OnRender again with the
 * new state. OnRender returns without drawing until all its inputs are usable. Horizontal
 * placement follows the alignment, and vertical placement depends on whether the font size is in
 * points or pixels.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls;

public sealed class TextViewCanvas : Canvas
{
    private TextViewFont? _font;
    private Brush? _textColor;
    private TextAlignment _textAlignment;

    /// <summary>
    /// A null string is ignored, which keeps the last text and skips the repaint.
    /// </summary>
    public void Redraw(string? text)
    {
        if (text is not null)
        {
            Text = text;
            InvalidateVisual();
        }
    }

    public TextViewFont? Font
    {
        get { return _font; }
        internal set
        {
            _font = value;
            InvalidateVisual();
        }
    }

    public Brush? TextColor
    {
        get { return _textColor; }
        internal set
        {
            _textColor = value;
            InvalidateVisual();
        }
    }

    public TextAlignment TextAlignment
    {
        get { return _textAlignment; }
        internal set
        {
            _textAlignment = value;
            InvalidateVisual();
        }
    }

    public string? Text { get; private set; }
    
    protected override void OnRender(DrawingContext dc)
    {
        // Nothing is drawn until text, font and color are all set. A font without a size (the
        // Invalid font of a missing or unusable font string) counts as unset: FormattedText
        // throws for a size of 0.
        if (Text is null || Font is null || Font.FontSize <= 0 || TextColor is null)
            return;

        var text = Text;
        // Point sizes go through FontSizeConverter into WPF device-independent units, so 12pt
        // becomes 12 × 96 / 72 = 16. Pixel sizes are used as they are.
        var fontSize = Font.SizeUnitIsPt
            ? (double) new FontSizeConverter().ConvertFrom($"{Font.FontSize}pt")
            : Font.FontSize;

        var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(
                    Font.FontFamily,
                    Font.IsItalic ? FontStyles.Italic : FontStyles.Normal,
                    Font.FontWeight,
                    FontStretches.Normal),
                fontSize,
                TextColor,
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                Trimming = TextTrimming.None,
                TextAlignment = TextAlignment
            };

        var rect = this.RenderSize;

        // With no MaxTextWidth set, FormattedText aligns the line against the x origin. The origin
        // is therefore the left edge for Left, the right edge for Right (where the text ends), and
        // the middle for Center or any other alignment.
        double startPoint = 0.0;
        if (TextAlignment == TextAlignment.Left)
            startPoint = 0.0;
        else if (TextAlignment == TextAlignment.Right)
            startPoint = rect.Width;
        else
            startPoint = rect.Width / 2.0;
        
        // Pixel-sized text is placed so its baseline lands on the bottom edge, at y = Height -
        // Baseline; a canvas 20 high with a baseline of 16 gives y = 4. The clip is twice the
        // canvas height, so glyph parts below the baseline are not cut off at the bottom edge.
        if (Font.SizeUnitIsPt == false)
        {
            // Clipping relative to draw context
            var clipRectLocation = new Point(0, 0);
            var clipRectSize = new Size(rect.Width, rect.Height * 2);

            dc.PushClip(new RectangleGeometry(new Rect(clipRectLocation, clipRectSize)));
            dc.DrawText(formattedText, new Point(startPoint, -(formattedText.Baseline - rect.Height)));
            dc.Pop();
        }
        else
        {
            // Point-sized text starts at the top edge and is clipped to the canvas bounds.
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, rect.Width, rect.Height)));
            dc.DrawText(formattedText, new Point(startPoint, 0));
            dc.Pop();
        }
    }
}
