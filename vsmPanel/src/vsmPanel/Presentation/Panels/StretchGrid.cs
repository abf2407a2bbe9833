using System;
using System.Windows;
using System.Windows.Controls;

namespace vsmPanel.Presentation.Panels
{
    /// <summary>
    /// Custom grid that is intended to be data-bound to the value that represents either the number of rows or columns
    /// and stretches to fill available space like UniformGrid does
    /// </summary>
    public class StretchGrid : Panel
    {
        /// <summary>
        /// Identifies the <see cref="Rows" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(int), typeof(StretchGrid),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Identifies the <see cref="Columns" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(StretchGrid),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the rows count.
        /// </summary>
        /// <value>
        /// The rows count.
        /// </value>
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the columns count.
        /// </summary>
        /// <value>
        /// The columns count.
        /// </value>
        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent element can give to the child elements.</param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // A finite width is split evenly, so 300 across 3 columns gives 100 per cell; an
            // unbounded width stays infinite so children report their natural width.
            var cellWidth = !double.IsInfinity(availableSize.Width) ? availableSize.Width / Columns : double.PositiveInfinity;
            var cellHeight = !double.IsInfinity(availableSize.Height) ? availableSize.Height / Rows : double.PositiveInfinity;

            var cellSize = new Size(cellWidth, cellHeight);

            // These collect the largest child size along any axis that was unbounded and are used
            // only for that axis.
            var forceMeasureWidth = 0.0;
            var forceMeasureHeight = 0.0;

            foreach (UIElement child in Children)
            {
                // Every child gets the same cell size, even children past Rows times Columns that
                // arrange never places.
                child.Measure(cellSize);

                if (double.IsInfinity(cellWidth))
                {
                    forceMeasureWidth = Math.Max(child.DesiredSize.Width, forceMeasureWidth);
                }

                if (double.IsInfinity(cellHeight))
                {
                    forceMeasureHeight = Math.Max(child.DesiredSize.Height, forceMeasureHeight);
                }
            }

            // With unbounded space each cell takes the widest child, so three columns with
            // children 40, 60 and 50 wide need 180 in total.
            if (double.IsInfinity(cellWidth))
            {
                cellWidth = forceMeasureWidth;
            }

            if (Double.IsInfinity(cellHeight))
            {
                cellHeight = forceMeasureHeight;
            }

            // With a finite available size this returns exactly that size, which stretches the
            // grid to fill the space given.
            return new Size(Columns * cellWidth, Rows * cellHeight);
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Zero Rows or Columns gives an infinite cell size here, because floating-point
            // division by zero does not throw.
            var cellSize = new Size(finalSize.Width / Columns, finalSize.Height / Rows);

            var currentRow = 0;
            var currentColumn = 0;

            foreach (UIElement child in Children)
            {
                // Cells fill row by row, so with 3 columns the fifth child lands in row 1, column
                // 1.
                var childRect = new Rect(
                    currentColumn * cellSize.Width,
                    currentRow * cellSize.Height,
                    cellSize.Width,
                    cellSize.Height);

                child.Arrange(childRect);

                currentColumn++;

                // The wrap check uses equality, so it only triggers when Columns is at least 1.
                if (currentColumn == Columns)
                {
                    currentColumn = 0;
                    currentRow++;

                    if (currentRow == Rows)
                    {
                        // Children beyond Rows times Columns are never arranged, so they get no
                        // place in the layout.
                        break;
                    }
                }
            }

            return finalSize;
        }
    }
}
