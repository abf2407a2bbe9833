/*
 * Lays out children in a grid with a fixed number of columns per row. MeasureOverride finds how
 * many children fit across the available width, then records each row's tallest child and each
 * column's widest child in _rowHeights and _columnWidths. ArrangeOverride places children left to
 * right, wraps after that column count, and sizes each cell from those arrays. Arrange depends on
 * the arrays from the latest measure pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class TilePanel : Panel
    {
        /// <summary>
        /// Per-row heights and per-column widths from the latest measure pass, read by
        /// ArrangeOverride.
        /// </summary>
        private double[] _rowHeights;
        private double[] _columnWidths;

        protected override Size MeasureOverride(Size availableSize)
        {
            // NaC marks that no column count has been estimated yet; nAC keeps the estimate across
            // passes, so later passes wrap each line after nAC children.
            const int NaC = int.MaxValue;
            int nAC = NaC;
            int noAlignedRows;
            // Children are measured with unlimited space so DesiredSize is their natural size;
            // each child is measured once and its result cached in measuredChildrenSizes.
            Size childSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            int childrenCount = Children.Count;
            Size measuredChildSize;
            double measuredHeight = 0.0, measuredWidth = 0.0;
            if (0 < childrenCount)
            {
                // measure children
                bool arrangeNone;
                Size?[] measuredChildrenSizes = new Size?[childrenCount];
                var measuredChildrenWidths = new System.Collections.Generic.List<double>();
                // Each pass tries the current column count. On overflow it lowers nAC to the
                // number of children that fitted on the failing line and tries again, stopping
                // once a pass fits or only one column remains. Example: width 100 and three
                // children 40 wide; pass one overflows at the third child (120 > 100), so nAC
                // becomes 2; pass two wraps after two children and fits.
                do
                {
                    arrangeNone = false;
                    measuredChildrenWidths.Clear();
                    var lineWidth = 0.0;
                    var nAlignedChildren = 0;
                    // measure and test (column per line) estimation, if not valid, recalculate with fewest columns
                    for (int i = 0; i < childrenCount; i++)
                    {
                        var child = Children[i];
                        if (!measuredChildrenSizes[i].HasValue)
                        {
                            child.Measure(childSize);
                            measuredChildSize = child.DesiredSize;
                            measuredChildrenSizes[i] = measuredChildSize;
                        }
                        else
                        {
                            measuredChildSize = measuredChildrenSizes[i].Value;
                        }
                        double width;
                        // measuredChildrenWidths holds the widest child seen so far at each column
                        // position, so a line is tested against full column widths and not only
                        // this child's width.
                        if (nAlignedChildren < measuredChildrenWidths.Count)
                        {
                            width = Math.Max(measuredChildrenWidths[nAlignedChildren], measuredChildSize.Width);
                            measuredChildrenWidths[nAlignedChildren] = width;
                        }
                        else
                        {
                            width = measuredChildSize.Width;
                            measuredChildrenWidths.Add(width);
                        }
                        // estimated columns per line
                        if (lineWidth + width > availableSize.Width)
                        {
                            // Math.Max keeps at least one column even when the first child of a
                            // line is wider than the available width.
                            nAC = Math.Max(1, nAlignedChildren);
                            arrangeNone = true;
                            break;
                        }
                        lineWidth += width;
                        nAlignedChildren++;
                        if (nAlignedChildren >= nAC)
                        {
                            nAlignedChildren = 0;
                            lineWidth = 0.0;
                        }
                    }
                    // set estimation of columns per line if not set by column overflow test
                    if (nAC == NaC)
                    {
                        // No overflow and no earlier estimate means every child fit on one line,
                        // so the column count equals the number of children.
                        nAC = nAlignedChildren;
                    }
                    // loop as long as estimated no. of columns gets too big (fewer rows, more columns)
                } while (arrangeNone && 1 < nAC);

                // rows have the same hight, consater the remaining row (maybe with single child)
                noAlignedRows = childrenCount / nAC + 1;
                // use the width of column in the first row for all rows
                _columnWidths = new double[nAC];
                // childrenCount / nAC + 1 rows: 5 children in 2 columns give 3 rows; 4 children
                // also give 3, and the last row stays at height 0, adding nothing to the total.
                _rowHeights = new double[noAlignedRows];
                int nic = 0, nir = 0;
                // This second sweep reads each child's cached DesiredSize and keeps the per-row
                // maximum height and the per-column maximum width.
                foreach (var childAny in Children)
                {
                    measuredChildSize = ((UIElement)childAny).DesiredSize;
                    if (measuredChildSize.Height > _rowHeights[nir])
                    {
                        _rowHeights[nir] = measuredChildSize.Height;
                    }
                    if (measuredChildSize.Width > _columnWidths[nic])
                    {
                        _columnWidths[nic] = measuredChildSize.Width;
                    }

                    nic++;
                    if (nic == nAC || childAny == Children[childrenCount - 1])
                    {
                        nic = 0;
                        nir++;
                    }
                }

                // calculate total hight and total width of aligned child items
                foreach (double rowHeight in _rowHeights)
                {
                    measuredHeight += rowHeight;
                }
                // The reported size is the sum of column widths and row heights, which can exceed
                // availableSize when a single column is still too wide.
                foreach (double columnWidth in _columnWidths)
                {
                    measuredWidth += columnWidth;
                }
            }
            // the width is no longer available
            return new Size(measuredWidth, measuredHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int nic = 0; // no. of column
            int nir = 0; // no. of row
            double x = 0.0, y = 0.0;
            // Before a measure pass the arrays are null and nothing is arranged.
            if (0 < Children.Count && _columnWidths != null && _rowHeights != null)
            {
                // arrange the children to rectangles of calculated sizes
                foreach (var child in Children)
                {
                    ((UIElement)child).Arrange(new Rect(x, y, _columnWidths[nic], _rowHeights[nir]));
                    // Each cell takes its column's width and its row's height from measure; after
                    // nAC cells, x returns to 0 and y moves down by that row's height.
                    x += _columnWidths[nic];
                    nic++;
                    if (nic == _columnWidths.Length)
                    {
                        nic = 0;
                        y += _rowHeights[nir];
                        x = 0;
                        nir++;
                    }
                }
            }
            // The full finalSize is returned whatever size the grid measured.
            return finalSize;
        }
    }
}
