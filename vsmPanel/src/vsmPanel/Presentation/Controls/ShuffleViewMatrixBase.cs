/*
 * Shared base for the shuffle-matrix controls. Subclasses set their size through the RenderWidth
 * and RenderHeight overrides, which MeasureOverride reports back to layout. The class also
 * provides text measurement with the shared typeface, loading of icons from embedded resources, a
 * plain button background, row and column size helpers, and repaints marshalled onto the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using vsmPanel.Data;

namespace vsmPanel.Presentation.Controls
{
    public abstract class ShuffleViewMatrixBase : PageItemView
    {
        /// <summary>
        /// Fixed extra width added to every row width by GetRenderTargetWidth. IconImageActiveSize
        /// is kept alongside it.
        /// </summary>
        protected const double IconImageSize = 20; 
        protected const double IconImageActiveSize = 30; 

        /// <summary>
        /// Both properties are registered with AffectsRender, so changing them repaints the control
        /// but does not re-measure it.
        /// </summary>
        public static readonly DependencyProperty FirstColumnWidthProperty = DependencyProperty.Register(nameof(FirstColumnWidth), typeof(double), typeof(ShuffleViewMatrixBase), new FrameworkPropertyMetadata(80.0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(ShuffleViewMatrixBase), new FrameworkPropertyMetadata(3.0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public double CornerRadius
        {
            set => SetValue(CornerRadiusProperty, value);
            get => (double)GetValue(CornerRadiusProperty);
        }

        public double FirstColumnWidth
        {
            set => SetValue(FirstColumnWidthProperty, value);
            get => (double)GetValue(FirstColumnWidthProperty);
        }

        /// <summary>
        /// Builds one FormattedText per string in the order given. A null entry is replaced with
        /// the literal placeholder text, so the result always has the same length as the input.
        /// </summary>
        public List<FormattedText> GetFormattedTextList(string[] text, int size, TextAlignment alignment = TextAlignment.Center)
        {
            List<FormattedText> lst = [];
            foreach (var txt in text)
            {
                // The DPI is read from this visual on each call, so the measured widths follow the
                // monitor the control is currently on.
                var ft = new FormattedText(txt ?? "null_label", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, DEFAULT_TYPEFACE, size, FontBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
                {
                    TextAlignment = alignment
                };
                lst.Add(ft);
            }
            return lst;
        }

        public FormattedText GetFormattedText(string text, int size, TextAlignment alignment = TextAlignment.Center)
        {
            return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, DEFAULT_TYPEFACE, size, FontBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                TextAlignment = alignment
            };
        }


        /// <summary>
        /// Looks up an icon under the vsmPanel.Resources.Icons. resource prefix. It returns null
        /// when the resource is missing or cannot be decoded, so callers must handle null.
        /// </summary>
        protected static ImageSource ImageSourceFromEmbeddedResource(string filename)
        {
            var assembly = typeof(ShuffleViewMatrixBase).Assembly;
            using var stream = assembly.GetManifestResourceStream("vsmPanel.Resources.Icons." + filename);
            if (stream == null)
                return null;

            BitmapFrame frame;
            try
            {
                // OnLoad decodes the whole image immediately, which lets the stream be disposed
                // when the using scope ends.
                frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            catch (Exception)
            {
                return null;
            }

            // A frozen bitmap can no longer be changed and can be shared across threads.
            frame?.Freeze();

            return frame;
        }

        /// <summary>
        /// Fills the button rectangle with a 1-pixel border. The defaults are LightGray for the
        /// border and WhiteSmoke for the fill when no brush is given.
        /// </summary>
        protected static void RenderButtonMouseMove(DrawingContext context, Rect rect, Brush borderBrush = null, Brush brush = null)
        {
            var borderPen = new Pen(borderBrush ?? Brushes.LightGray, 1);
            context.DrawRectangle(brush ?? Brushes.WhiteSmoke, borderPen, rect);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Whatever is available, the desired size is always the subclass's computed
            // RenderWidth by RenderHeight.
            return new Size(RenderWidth, RenderHeight);
        }

        protected virtual double GetRenderTargetWidth(int columnCount)
        {
            // For example, 5 columns at ColumnWidth 40 give 5 × 40 + 20 = 220.
            return ColumnWidth * columnCount + IconImageSize;
        }

        protected virtual double GetRenderTargetHeight(int rowCount)
        {
            if (!(RowHeight * 2 + rowCount > 0))
                return 0;

            // The height is whole rows. Two rows at RowHeight 30 give 60.
            return RowHeight * rowCount;
        }

        /// <summary>
        /// Queues the repaint on the control's dispatcher, so it can be called from handlers that
        /// might run off the UI thread.
        /// </summary>
        protected void InvalidateVisualBeginInvoke() => Dispatcher.BeginInvoke(InvalidateVisual);

    }
}
