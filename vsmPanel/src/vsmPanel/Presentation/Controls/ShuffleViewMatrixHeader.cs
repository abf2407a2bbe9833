/*
 * Draws the two-row column header above the crosspoint grid from the hierarchical target names in
 * IShuffleHeaderViewModel. Titles go in the first row, each spanning its subtitle columns.
 * Subtitles go in the second row, one per column. The column width comes from measuring every
 * title and subtitle and passing the widths to the view model. That width is stored in
 * ColumnWidth, where the base width helpers read it. Binding a new context moves the
 * PropertyChanged subscription to it and re-measures. Each render recomputes the width and resets
 * Width.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Lanrotor.Common.Extensions;
using vsmPanel.Presentation.Controls.Shuffle.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public sealed class ShuffleViewMatrixHeader : ShuffleViewMatrixBase
    {
        #region--DependencyProperty--------------------------------------------------
        public static readonly DependencyProperty HeaderContextProperty = DependencyProperty.Register(nameof(HeaderContext), typeof(IShuffleHeaderViewModel), typeof(ShuffleViewMatrixHeader), new PropertyMetadata(OnTargetsPropertyChanged));

        #endregion

        private const double DEFAULT_COLUMNWIDTH = 10;
        /// <summary>
        /// Padding added on each side of the minimum column width returned by the view model.
        /// </summary>
        private const double COLUMN_MARGIN = 4;

        #region--Interface------------------------------------------------------------       
        public IShuffleHeaderViewModel HeaderContext
        {
            get => GetValue(HeaderContextProperty) as IShuffleHeaderViewModel;
            set => SetValue(HeaderContextProperty, value);
        }
        #endregion

        #region--Event----------------------------------------------------------------
        private static void OnTargetsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The DependencyObject is cast directly, so the property can only live on this control
            // type.
            var shuffleMatrixHeader = (ShuffleViewMatrixHeader)d;
            shuffleMatrixHeader?.OnTargetPropertyChanged(shuffleMatrixHeader, e);
        }

        private void OnTargetPropertyChanged(ShuffleViewMatrixHeader sender, DependencyPropertyChangedEventArgs e)
        {
            // The subscription swap and the width recomputation are queued on the dispatcher, not
            // run inside the property-change callback.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The handler is unhooked from the old context so that it no longer repaints this
                // control.
                if (e.OldValue is IShuffleHeaderViewModel oldValue)
                    oldValue.PropertyChanged -= sender.HeaderContext_PropertyChanged;

                if (e.NewValue is IShuffleHeaderViewModel newValue)
                {
                    newValue.PropertyChanged += sender.HeaderContext_PropertyChanged;

                    // The width has to be recomputed before InvalidateMeasure, because RenderWidth
                    // depends on ColumnWidth through GetRenderTargetWidth.
                    ColumnWidth = DetermineColumnWidth(out var tw);
                    InvalidateMeasure();
                }
            }));
        }

        private void HeaderContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateVisualBeginInvoke();
        }
        #endregion

        #region--Proted---------------------------------------------------------------
        protected override double RenderWidth => GetRenderTargetWidth(HeaderContext?.CountColumn ?? 1);

        /// <summary>
        /// Always two rows: titles in the first and subtitles in the second.
        /// </summary>
        protected override double RenderHeight => GetRenderTargetHeight(2);

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Width is set explicitly on every render, so the header follows its computed width
            // even when ColumnWidth changes here without a re-measure.
            Width = RenderWidth;

            if (HeaderContext == null)
            {
                DrawBackground(drawingContext);
                return;
            }

            // ColumnWidth is recomputed on every paint from the current text measurements, which
            // keeps it in step with whatever the view model now returns.
            var columnWdith = ColumnWidth = DetermineColumnWidth(out var titleWidths);

            DrawBackground(drawingContext); //redraw in order not to overflow backcolor

            if (titleWidths == null)
                return;

            var rowHeight = RowHeight;
            var middle = 0.5 * rowHeight;
            var offY = 4;
            var offX = 0.0;
            var x = offX;
            var y = offY + rowHeight;
            // The bracket line under a title sits at 90% of the first row's height.
            var offsetTitle = rowHeight * 0.1;
            var line1Y = rowHeight - offsetTitle;

            var halfWidth = columnWdith * 0.5;
            // Each column's underline is drawn 4 pixels above the bottom edge and inset 4 pixels
            // on each side (LineMargin / 2).
            var tail = RenderHeight - 4;
            const double LineMargin = 8;
            var lineW = columnWdith - LineMargin;

            var hPen = new Pen(GridBrush, 1);

            var i = 0;
            foreach (var hi in titleWidths)
            {
                // A title spans all of its subtitle columns. With width 50 and 3 subtitles, it is
                // 150 wide.
                var hiWidth = columnWdith * hi.SubtitleList.Count();

                if (hi.Title.IsVisible())
                {
                    // A title with no subtitles, or only empty ones, is moved down to mid-row.
                    // Otherwise it starts 4 pixels from the top.
                    var offYTitle = hi.SubtitleList.Count == 0 || hi.SubtitleList.All(x => string.IsNullOrEmpty(x))
                        ? middle
                        : offY;

                    drawingContext.DrawText(
                        NewFormattedText(hi.Title, DEFAULT_FONT_SIZE, TextAlignment.Center, hiWidth),
                        new Point(offX, offYTitle));
                }

                // The bracket line under a title is drawn only when it has more than one subtitle
                // column.
                var hasLine = hi.SubtitleList.Count() > 1;

                var rowLeftX = x + halfWidth;
                var rowX = rowLeftX;
                foreach (var st in hi.SubtitleList)
                {
                    if (st.IsVisible())
                    {
                        // Each subtitle is centred in its own column in the second row (y = 4 +
                        // rowHeight). The underline is drawn even when the subtitle is not drawn.
                        var formattedText = NewFormattedText(st, DEFAULT_FONT_SIZE, TextAlignment.Center, columnWdith);

                        drawingContext.DrawText(
                            formattedText,
                            new Point(x, y)
                        );
                    }

                    var lineX = x + LineMargin / 2d;
                    drawingContext.DrawLine(hPen, new Point(lineX, tail), new Point(lineX + lineW, tail));
                    x += columnWdith;
                    rowX += columnWdith;
                }

                var rowRightX = rowX;

                if (hasLine)
                {
                    // The bracket runs from the centre of the group's first column to the centre
                    // of its last. With width 50, 3 columns and a group starting at x0, that is x0
                    // + 25 to x0 + 125.
                    rowRightX = x - halfWidth;
                    drawingContext.DrawLine(hPen, new Point(rowLeftX, line1Y), new Point(rowRightX, line1Y));
                }

                // The next group's title starts where this group's columns end.
                offX = offX + hiWidth;
                i++;
            }
        }

        /// <summary>
        /// Returns the default width of 10 when no context is bound or the context returns no
        /// names. Otherwise it measures every title and subtitle at DEFAULT_FONT_SIZE and lets the
        /// view model pick the minimum base column width from those pixel widths. For example, a
        /// minimum of 42 gives 42 + 2 × 4 = 50.
        /// </summary>
        private double DetermineColumnWidth(out TitleWidth<string>[] titleWidths)
        {
            titleWidths = [];
            var targetHierarchicalnames = HeaderContext?.GetHierarchicalNames();
            if (targetHierarchicalnames == null)
                return DEFAULT_COLUMNWIDTH;

            // The names are materialised once, so they are enumerated only once and the same array
            // can be returned to OnRender.
            titleWidths = targetHierarchicalnames as TitleWidth<string>[] ?? targetHierarchicalnames.ToArray();

            var titleWidthList = titleWidths.Select(hi =>
            {
                var titleText = GetFormattedText(hi.Title, DEFAULT_FONT_SIZE);
                var subTitleTextList = hi.SubtitleList?.Select(st => GetFormattedText(st, DEFAULT_FONT_SIZE).Width);
                return new TitleWidth<double>
                {
                    Title = titleText.Width,
                    SubtitleList = subTitleTextList.ToList()
                };
            }).ToArray();

            var columnWidth = HeaderContext.DetermineMinBaseColumnWindth(titleWidthList) + COLUMN_MARGIN * 2;
            return columnWidth;
        }

        private void DrawBackground(DrawingContext drawingContext)
        {
            // Fills the full computed header area with the rounded background, using the current
            // RenderWidth, which depends on ColumnWidth.
            drawingContext.DrawRoundedRectangle(
                Background, null,
                new Rect(0, 0, RenderWidth, RenderHeight), CornerRadius, CornerRadius);
        }
        #endregion

    }
}
