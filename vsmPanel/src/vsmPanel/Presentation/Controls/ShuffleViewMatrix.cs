/*
 * Draws the crosspoint grid for one group of sources, with one column per target and one row per
 * source, and turns clicks on its cells into pending routes. When collapsed it is a single row
 * with one dot per target, showing that target's confirmed and pending state. When expanded it has
 * a header row and then one row per source. Confirmed and pending crosspoints are drawn as dots,
 * and a smaller dot marks the cell under the mouse. Mouse handlers keep the hovered target and
 * source indices, which render reads. Clicks go to SourcesMatrix.AddPendingItem. Model changes
 * trigger a repaint queued on the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Presentation.Controls.Shuffle.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public class ShuffleViewMatrix : ShuffleViewMatrixMain
    {
        /// <summary>
        /// Width is CountColumn columns plus the base class's fixed icon allowance. It falls back
        /// to one column when no matrix is bound.
        /// </summary>
        protected override double RenderWidth => GetRenderTargetWidth(SourcesMatrix?.CountColumn ?? 1);

        /// <summary>
        /// Expanded height is SourceCount + 1 rows because the first row is a header band above the
        /// source rows. For example, 3 sources at RowHeight 30 give 4 × 30 = 120. Collapsed or
        /// unbound, the control is one row high.
        /// </summary>
        protected override double RenderHeight => GetRenderTargetHeight(IsExpanded ? SourcesMatrix?.SourceCount + 1 ?? 1 : 1);

        /// <summary>
        /// Indices of the hovered cell, or -1 when the mouse has left the control. They are only
        /// read by RenderExpanded.
        /// </summary>
        private int _targetIdx = -1;
        private int _sourceIdx = -1;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var pt = e.GetPosition(this);
            // The old indices are kept so that the control repaints only when the hovered cell
            // changes, not on every pixel of movement.
            var idxTarget = _targetIdx;
            var idxSource = _sourceIdx;
            // TryGetCrosspoint writes its out values even when it returns false, so these fields
            // can hold out-of-range indices. RenderExpanded bounds-checks them before drawing the
            // hover dot.
            TryGetCrosspoint(pt.X, pt.Y, out _targetIdx, out _sourceIdx);
            if (idxTarget != _targetIdx || idxSource != _sourceIdx)
                InvalidateVisual();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            var pt = e.GetPosition(this);
            IMatrixItemViewModel itemViewModel = null;
            // Cells can only be picked while expanded. AddPendingItem receives the target (column)
            // and source (row) indices.
            if (IsExpanded && TryGetCrosspoint(pt.X, pt.Y, out var idxTarget, out var idxSource))
                itemViewModel = SourcesMatrix.AddPendingItem(idxTarget, idxSource);

            // The control repaints only when the model returns a valid item. Other model updates
            // reach the screen through matrixViewModel_PropertyChanged.
            if (itemViewModel?.IsValid == true)
                InvalidateVisual();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Resetting both indices to -1 makes the bounds check in RenderExpanded fail, which
            // removes the hover dot on the next paint.
            _targetIdx = -1;
            _sourceIdx = -1;
            InvalidateVisual();
        }

        protected override void RenderCollapsed(DrawingContext drawingContext)
        {
            var cornerRadius = CornerRadius;

            var perColumnWidth = ColumnWidth;
            var perRowHeight = RowHeight;
            var pen = new Pen(GridBrush, 1.5);

            // Back ground
            drawingContext.DrawRoundedRectangle(Background, null, new Rect(0, 0, RenderWidth, RenderHeight), cornerRadius, cornerRadius);

            // Vertical
            var targetCount = TargetCount;
            // Columns start after a 4-pixel left pad, and each line sits at its column's centre.
            // With ColumnWidth 40, column 0 is at x = 24 and column 1 at x = 64.
            var startX = 4 + perColumnWidth * 0.5;
            // In the single collapsed row, lines run from 10% to 90% of the row height, and the
            // dot is centred halfway between those two points.
            var top = perRowHeight * 0.1;
            var bottom = perRowHeight * 0.9;
            DrawVerticalLines(drawingContext, perColumnWidth, top, pen, startX, targetCount, bottom);

            // Crosspoints
            if (SourcesMatrix != null)
            {
                for (var i = 0; i < targetCount; i++)
                {
                    // Item1 is treated as the target's confirmed item and Item2 as its pending
                    // item. A target is skipped when it has no pair, or when the confirmed item is
                    // invalid and nothing is pending.
                    var not_null = SourcesMatrix.GetConfirmedPendingPair(i);
                    if (not_null == null || (not_null.Item1.IsValid == false && not_null.Item2 == null))
                        continue;

                    // Brush choice: with no pending item, the dot uses the confirmed item's brush.
                    // If both are present and the confirmed item is valid, a half-and-half
                    // gradient of the two colours shows the pending change. Otherwise the pending
                    // item's brush is used alone. The gradient branch casts both brushes to
                    // SolidColorBrush.
                    var brush = not_null.Item2 == null
                        ? not_null.Item1.Brush
                        : not_null.Item1.IsValid
                            ? BrushFactory.CreateGradientBrush_Half(((SolidColorBrush)not_null.Item1.Brush).Color, ((SolidColorBrush)not_null.Item2.Brush).Color)
                            : not_null.Item2.Brush;

                    var x = Compute_X_coor(startX, i, perColumnWidth);
                    // Each collapsed dot is drawn at 60% opacity. Pop must follow every
                    // PushOpacity, or later drawing calls would inherit the opacity.
                    drawingContext.PushOpacity(0.6);
                    drawingContext.DrawEllipse(brush, null, new Point(x, top + (bottom - top) / 2), 8, 8);
                    drawingContext.Pop();
                }
            }
        }

        protected override void RenderExpanded(DrawingContext drawingContext)
        {
            var perColumnWidth = ColumnWidth;
            var perRowHeight = RowHeight;
            var sourceCount = SourceCount;
            var targetCount = TargetCount;
            var cornerRadius = CornerRadius;
            var pen = new Pen(GridBrush, 1.5);

            // Back ground
            drawingContext.DrawRoundedRectangle(Background, null, new Rect(0, 0, RenderWidth, RenderHeight), cornerRadius, cornerRadius);

            // Horizontal
            DrawHorizontalLines(drawingContext, perColumnWidth, perRowHeight, targetCount, pen);

            // Vertical
            var startX = 4 + perColumnWidth * 0.5;
            // Vertical lines start at 80% of the header row and extend one row height per source.
            // With RowHeight 30 and 3 sources they run from y = 24 to y = 114.
            var top = perRowHeight * 0.8;
            var bottom = perRowHeight * 0.8 + perRowHeight * sourceCount;
            DrawVerticalLines(drawingContext, perColumnWidth, top, pen, startX, targetCount, bottom);

            // Crosspoints
            if (SourcesMatrix != null)
            {
                // Confirmed items are drawn first and pending items after them, so a pending dot
                // in the same cell is painted on top of the confirmed one.
                foreach (var item in SourcesMatrix.ConfirmedItemList)
                {
                    if (item.IsValid)
                        DrawCrosspointExpanded(drawingContext, startX, perColumnWidth, perRowHeight, item);
                }

                foreach (var item in SourcesMatrix.PendingItemList)
                {
                    if (item.IsValid)
                        DrawCrosspointExpanded(drawingContext, startX, perColumnWidth, perRowHeight, item);
                }
            }

            // point under cursor
            if (_sourceIdx >= 0 && _targetIdx >= 0 && _sourceIdx < SourceCount && _targetIdx < TargetCount)
            {
                // The hover dot uses the same grid formula as DrawCrosspointExpanded but with
                // radius 4. That puts it on the row's horizontal line and the column's vertical
                // line.
                var x = 4 + perColumnWidth * 0.5 + perColumnWidth * _targetIdx;
                var y = perRowHeight + perRowHeight * 0.35 + perRowHeight * _sourceIdx;
                drawingContext.DrawEllipse(GridBrush, null, new Point(x, y), 4, 4);
            }
        }

        protected override void OnIsExpandedChanged(bool state)
        {
            // RenderHeight depends on IsExpanded, so the layout must be re-measured, not just
            // repainted.
            InvalidateMeasure();
        }

        protected override void matrixViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The repaint is queued through the dispatcher, so model notifications never call
            // InvalidateVisual directly.
            InvalidateVisualBeginInvoke();
        }

        /// <summary>
        /// One line is drawn per source label, not per SourceCount. Each line lies 35% of the way
        /// into its row below the header row. With RowHeight 30, the lines are at y = 40.5, 70.5
        /// and so on, and each spans every target column from x = 4.
        /// </summary>
        private void DrawHorizontalLines(DrawingContext drawingContext, double perColumnWidth, double perRowHeight, int targetCount, Pen pen)
        {
            var labels = SourcesMatrix?.SourceLabels;
            if (labels != null)
            {
                var y = perRowHeight;
                foreach (var name in labels)
                {
                    y += perRowHeight * 0.35; // top offset
                    drawingContext.DrawLine(pen, new Point(4, y), new Point(4 + perColumnWidth * targetCount, y));
                    y += perRowHeight * 0.65; // bottom offset
                }
            }
        }

        private void DrawVerticalLines(DrawingContext drawingContext, double perColumnWidth, double top, Pen pen, double startX, int count, double bottom)
        {
            for (var i = 0; i < count; i++)
            {
                var x = Compute_X_coor(startX, i, perColumnWidth);
                drawingContext.DrawLine(pen, new Point(x, top), new Point(x, bottom));
            }
        }

        private static void DrawCrosspointExpanded(DrawingContext drawingContext, double startX, double perColumnWidth, double perRowHeight, IMatrixItemViewModel item)
        {
            var x = Compute_X_coor(startX, item.X.Value, perColumnWidth);
            // Y is the source index and X the target index. Row k's centre line is at RowHeight ×
            // (1 + k) + 0.35 × RowHeight, the same as the horizontal grid lines.
            var y = perRowHeight + perRowHeight * 0.35 + item.Y.Value * perRowHeight;
            drawingContext.DrawEllipse(item.Brush, null, new Point(x, y), 8, 8);
        }

        private static double Compute_X_coor(double startX, int i, double perColumnWidth) => startX + perColumnWidth * i;

        /// <summary>
        /// Maps a point in control coordinates to a cell. It returns true only when both indices
        /// fall inside TargetCount and SourceCount.
        /// </summary>
        private bool TryGetCrosspoint(double x, double y, out int idxTarget, out int idxSource)
        {
            idxTarget = idxSource = -1;
            // Points in the header row (y < RowHeight) never map to a source row.
            if (x < 0 || y < RowHeight)
                return false;

            // Integer division gives whole cells. With ColumnWidth 40 and RowHeight 30, the point
            // (130, 75) maps to target (130 − 4) / 40 = 3 and source (75 − 30) / 30 = 1.
            idxTarget = Math.DivRem((int)(x - 4), (int)ColumnWidth, out var xRem);
            idxSource = Math.DivRem((int)(y - RowHeight), (int)RowHeight, out var yRem);

            return !(idxTarget < 0 || idxSource < 0 || idxTarget >= TargetCount || idxSource >= SourceCount);
        }
    }
}
