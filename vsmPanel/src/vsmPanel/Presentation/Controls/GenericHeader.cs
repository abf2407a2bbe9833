/*
 * Draws a single header row of column titles over the control background, and supplies the drawing
 * and centring helpers that GenericGrid reuses. The header view model arrives as a dependency
 * property value, and its PropertyChanged events trigger repaints. Each repaint walks the visible
 * titles with their left positions, filling each title's background and drawing its text centred.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public class GenericHeader : PageItemView
    {
        protected const double DEFAULT_COLUMNWIDTH = 10;
        protected const double COLUMN_MARGIN = 4;

        /// <summary>
        /// Set and cleared by OnPropertyChanged; while it is null, only the background is drawn.
        /// </summary>
        protected IHorizontalHeaderViewModel _headerContext;

        #region properties

        protected override double RenderWidth
        {
            get { return _headerContext?.RenderViewportWidth ?? 0; }
        }

        /// <summary>
        /// The header is exactly one row tall.
        /// </summary>
        protected override double RenderHeight
        {
            get { return RowHeight; }
        }

        /// <summary>
        /// Rectangle covering the whole control at its render size, used to paint the background.
        /// </summary>
        protected Rect ControlRect
        {
            get { return new Rect(0, 0, RenderWidth, RenderHeight); }
        }

        #endregion properties

        #region properties values changed

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.OldValue is IHorizontalHeaderViewModel oldHeaderViewContext)
            {
                oldHeaderViewContext.PropertyChanged -= HeaderContext_PropertyChanged;
                _headerContext = null;
            }

            if (e.NewValue is IHorizontalHeaderViewModel newHeaderViewContext)
            {
                _headerContext = newHeaderViewContext;
                _headerContext.PropertyChanged += HeaderContext_PropertyChanged;
                InvalidateVisual();
            }
        }

        #endregion properties values changed

        #region rendering

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Width = RenderWidth;
            Height = RenderHeight;

            if (_headerContext == null)
            {
                DrawBackground(drawingContext);
                return;
            }
            DrawBackground(drawingContext);
            // The callback receives each visible title's left x, the title and its viewport index;
            // each background fills the full column width and the control height.
            _headerContext.ForEachTitleViewport((left, title, idx) => 
            {
                Point topLeft = new Point(left, 0);
                if (title.Background != null)
                {
                    var backgroundRect = new Rect(topLeft, new Size(title.Width, this.Height));
                    drawingContext.DrawRectangle(title.Background, null, backgroundRect);
                }
                if (!String.IsNullOrEmpty(title.Title))
                {
                    DrawText(drawingContext, title.Title, title.Width, title.Foreground, topLeft);
                }
            });
        }

        protected void DrawBackground(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, ControlRect);
        }

        /// <summary>
        /// Text is laid out centred within the given width and centred vertically in one RowHeight
        /// measured from topLeft.Y: with a top of 40, RowHeight 20 and text 14 high, it is drawn at
        /// 43.
        /// </summary>
        protected void DrawText(DrawingContext drawContext, string text, double width, Brush foreground, Point topLeft)
        {
            var formattedText = NewFormattedText(text, DEFAULT_FONT_SIZE, TextAlignment.Center, width, foreground);
            drawContext.DrawText(formattedText, new Point(topLeft.X, AlignAtCenter(topLeft.Y, RowHeight, formattedText.Height)));
        }

        #endregion rendering

        #region event

        private void HeaderContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }
        #endregion event

        #region helpers

        /// <summary>
        /// Returns the start coordinate that centres content in a container; content longer than
        /// the container gets a negative offset and overhangs both ends equally, so a container of
        /// 10 and content of 14 start at minus 2.
        /// </summary>
        protected double AlignAtCenter(double containerStart, double containerLength, double contentLength)
        {
            return containerStart + OffsetContent_AlignCenter(containerLength, contentLength);
        }

        protected double OffsetContent_AlignCenter(double containerLength, double contentLength)
        {
            return (containerLength - contentLength) / 2;
        }
        #endregion helpers
    }
}
