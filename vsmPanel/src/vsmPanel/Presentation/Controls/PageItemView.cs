/*
 * Abstract base for elements that draw a page item on a grid. It supplies brush, column-width and
 * row-height dependency properties that each trigger a repaint, plus text and default-value
 * helpers for subclass rendering. Subclasses report their drawn size through RenderWidth and
 * RenderHeight and build labels with NewFormattedText, which falls back to FontBrush.
 */
using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls
{
    public abstract class PageItemView : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background",
            typeof(Brush),
            typeof(PageItemView),
            new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FontBrushProperty = DependencyProperty.Register(
            "FontBrush",
            typeof(Brush),
            typeof(PageItemView),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty GridBrushProperty = DependencyProperty.Register(
            "GridBrush",
            typeof(Brush),
            typeof(PageItemView),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered under the name "ColumnWidth", the name that XAML and bindings use even though
        /// the field is named differently; the default is 80 pixels.
        /// </summary>
        public static readonly DependencyProperty PerColumnWidthProperty = DependencyProperty.Register(
            "ColumnWidth",
            typeof(double),
            typeof(PageItemView),
            new FrameworkPropertyMetadata(80d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register(
            "RowHeight",
            typeof(double),
            typeof(PageItemView),
            new FrameworkPropertyMetadata(24d, FrameworkPropertyMetadataOptions.AffectsRender));

        protected const int DEFAULT_FONT_SIZE = 12;
        protected const double DEFAULT_OFFSET = 4;

        /// <summary>
        /// One Arial typeface per instance, used for all text this element formats.
        /// </summary>
        protected readonly Typeface DEFAULT_TYPEFACE = new Typeface("Arial");

        protected abstract double RenderWidth { get; }

        protected abstract double RenderHeight { get; }

        public double ColumnWidth
        {
            get { return (double)GetValue(PerColumnWidthProperty); }
            set { SetValue(PerColumnWidthProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public Brush FontBrush
        {
            get { return (Brush)GetValue(FontBrushProperty); }
            set { SetValue(FontBrushProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush GridBrush
        {
            get { return (Brush)GetValue(GridBrushProperty); }
            set { SetValue(GridBrushProperty, value); }
        }

        /// <summary>
        /// Example: ValueOrDefault&lt;double&gt;(null, 4) returns 4, and a value that is set comes
        /// back unchanged.
        /// </summary>
        protected static T ValueOrDefault<T>(T? value, T @default)
            where T : struct
        {
            return value ?? @default;
        }

        /// <summary>
        /// Text is shaped with the invariant culture, left to right, in DEFAULT_TYPEFACE and capped
        /// at one line, so output does not vary with the user's locale.
        /// </summary>
        protected FormattedText NewFormattedText(string text, int size,
            TextAlignment alignment = TextAlignment.Center,
            double? maxTextWidth = null, Brush fontBrush = null)
        {
            // PixelsPerDip comes from the element's current DPI so glyphs are sized for its
            // monitor; a null maxTextWidth becomes 0.
            return new FormattedText(
                text,
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                DEFAULT_TYPEFACE,
                size,
                fontBrush ?? FontBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                TextAlignment = alignment,
                MaxTextWidth = maxTextWidth ?? 0,
                MaxLineCount = 1
            };
        }
    }
}
