/*
 * Draws the left label column that sits beside the crosspoint grid. Its height uses the same rule
 * as ShuffleViewMatrix, so its rows line up with the grid. It paints the group's header line in
 * both states. When expanded, it adds one source label per row below the header. Clicks either
 * toggle IsExpanded, which re-measures this control, or ask the source model to insert a group.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
namespace vsmPanel.Presentation.Controls
{
    public class ShuffleViewMatrixFirstColumn : ShuffleViewMatrixLeft
    {
        protected override double RenderHeight => GetRenderTargetHeight(IsExpanded ? SourcesMatrix?.SourceCount + 1 ?? 1 : 1);

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The header line is drawn after the base rendering, so it sits on top of whatever the
            // base paints.
            RenderHeaderLine(drawingContext, IsExpanded);
        }

        protected override void OnIsExpandedChanged(bool state)
        {
            // Height depends on IsExpanded, so a re-measure is needed for the rows to stay aligned
            // with the grid.
            InvalidateMeasure();
        }

        protected override void RenderCollapsed(DrawingContext drawingContext)
        {
            var cornerRadius = CornerRadius;
            drawingContext.DrawRoundedRectangle(Background, null, new Rect(0, 0, RenderWidth, RenderHeight), cornerRadius, cornerRadius);
        }

        protected override void RenderExpanded(DrawingContext drawingContext)
        {
            // The label column uses FirstColumnWidth, not ColumnWidth, because it is sized
            // separately from the grid's target columns.
            var perColumnWidth = FirstColumnWidth;
            var perRowHeight = RowHeight;
            var targetCount = TargetCount;
            var cornerRadius = CornerRadius;
            var pen = new Pen(GridBrush, 1.5);

            // Back ground
            drawingContext.DrawRoundedRectangle(Background, null, new Rect(0, 0, RenderWidth, RenderHeight), cornerRadius, cornerRadius);

            // Horizontal
            DrawHorizontalLines(drawingContext, perColumnWidth, perRowHeight, targetCount, pen);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            var pt = e.GetPosition(this);
            // The expand/collapse area toggles the state; the "+" icon asks the server to insert a
            // source after this group. Clicks elsewhere in the column do nothing.
            if (ExpandCollapseTapRect.Contains(pt))
                IsExpanded = !IsExpanded;
            else if (InsertIconPlusImageRect.Contains(pt))
                (SourcesMatrix as MatrixViewModel)?.Sources?.RaiseRequestGroupInsertionEvent();
        }

        private void RenderHeaderLine(DrawingContext context, bool isExpanded)
        {
            // With no matrix bound, the header line is drawn with an empty name.
            var name = SourcesMatrix?.SourceName ?? string.Empty;
            RenderLeftLine(context, isExpanded, name);
        }

        /// <summary>
        /// Label k is drawn at the top of row k + 1 (y = RowHeight × (k + 1)), starting at x = 4
        /// and centred across FirstColumnWidth. The header row above it is left for
        /// RenderHeaderLine.
        /// </summary>
        private void DrawHorizontalLines(DrawingContext drawingContext, double perColumnWidth, double perRowHeight, int targetCount, Pen pen)
        {
            var labels = SourcesMatrix?.SourceLabels;
            if (labels != null)
            {
                var y = perRowHeight;
                foreach (var name in labels)
                {                   
                    drawingContext.DrawText(NewFormattedText(name, DEFAULT_FONT_SIZE, TextAlignment.Center, FirstColumnWidth), new Point(4, y));
                    y += perRowHeight;
                }
            }
        }

    }
}
