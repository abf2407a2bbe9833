/*
 * Places children in a grid of Columns items per row, filling rows in child order. With a finite
 * width, each child gets one column share scaled by its MagnificationRatio. Each row's widths are
 * then scaled again so the row fills the available width. With an infinite width, children keep
 * their desired sizes. Measure stores each row's height and scaling in _rowInfos, which
 * ArrangeOverride reads row by row, so arrange depends on the previous measure over the same
 * children and Columns. An AlarmNodePanelAdorner set as the adorner is told of child changes and
 * repainted after arrange.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using vsmPanel.Presentation.Controls;

namespace vsmPanel.Presentation.Panels;

public class RowPanel : Panel
{
    private class RowInfo
    {
        public double Height { get; set; }
        public double RequestedRowWidth { get; set; }
        /// <summary>
        /// Available width divided by RequestedRowWidth; it is ignored when ArrangeInDesiredSize is
        /// true.
        /// </summary>
        public double ChildWidthModifier { get; set; }
        public int ChildCount { get; set; }
        public bool ArrangeInDesiredSize { get; set; }
    }

    /// <summary>
    /// The default is 16 columns, and coercion keeps it at least 1, so the modulo and division by
    /// Columns never see zero.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns",
        typeof(int), typeof(RowPanel), new FrameworkPropertyMetadata(16, FrameworkPropertyMetadataOptions.AffectsMeasure, null, CoerceColumnsProperty));
    /// <summary>
    /// This is attached to children and affects the parent's measure, so changing one child's ratio
    /// re-measures this panel.
    /// </summary>
    public static readonly DependencyProperty MagnificationRatioProperty =
        DependencyProperty.RegisterAttached("MagnificationRatio", typeof(double), typeof(RowPanel),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));
    /// <summary>
    /// It stays -1 on a child until a finite-width measure sets its row.
    /// </summary>
    public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(RowPanel), new UIPropertyMetadata(-1));

    private List<RowInfo> _rowInfos = [];
    private const double MinUnhilightedWidth = 20.0;
    private Adorner _adorner;

    public int Columns
    {
        get
        {
            return (int)GetValue(ColumnsProperty);
        }
        set
        {
            SetValue(ColumnsProperty, value);
        }
    }

    private static object CoerceColumnsProperty(DependencyObject obj, object value)
    {
        var columns = (int)value;
        return Math.Max(1, columns);
    }

    public static double GetMagnificationRatio(DependencyObject obj)
    {
        return (double)obj.GetValue(MagnificationRatioProperty);
    }

    public static void SetMagnificationRatio(DependencyObject obj, double value)
    {
        obj.SetValue(MagnificationRatioProperty, value);
    }

    private static int GetRow(DependencyObject obj)
    {
        return (int)obj.GetValue(RowProperty);
    }

    private static void SetRow(DependencyObject obj, int value)
    {
        obj.SetValue(RowProperty, value);
    }

    public Adorner Adorner
    {
        get
        {
            return _adorner;
        }
        set
        {
            _adorner = value;
            if (value == null)
            {
                return;
            }

            // A newly set AlarmNodePanelAdorner is handed every current child as added, so it
            // starts in step with the panel.
            if (Adorner is not AlarmNodePanelAdorner alarmNodePanelAdorner)
            {
                return;
            }

            foreach (FrameworkElement frameworkElement in Children)
            {
                alarmNodePanelAdorner.NotifyChildrenChanged(frameworkElement, null);
            }
        }
    }

    protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
    {
        base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        if (Adorner == null)
        {
            return;
        }

        if (Adorner is AlarmNodePanelAdorner alarmNodePanelAdorner)
        {
            alarmNodePanelAdorner.NotifyChildrenChanged((FrameworkElement)visualAdded,
                (FrameworkElement)visualRemoved);
        }

        // The adorner is repainted whatever its type.
        Adorner.InvalidateVisual();
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (double.IsInfinity(availableSize.Width))
        {
            return MeasureWithInfiniteWidth();
        }

        return MeasureWithFiniteWidth(availableSize);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var count = Children.Count;
        RowInfo rowInfo = null;
        var columns = Columns;
        var rowIndex = 0;
        var point = new Point(0.0, 0.0);
        // All columns share the final width equally; rows come from _rowInfos in the same order
        // measure built them.
        var columnWidth = finalSize.Width / columns;
        for (var i = 0; i < count; i++)
        {
            if (i % columns == 0)
            {
                rowInfo = _rowInfos[rowIndex];
            }

            var uiElement = Children[i];
            var desiredSize = uiElement.DesiredSize;
            if (!rowInfo.ArrangeInDesiredSize)
            {
                // In finite-width rows the width is recomputed exactly as measure did (column
                // width × ratio × modifier); the height is always the row height.
                desiredSize.Width = columnWidth * GetMagnificationRatio(uiElement) * rowInfo.ChildWidthModifier;
            }

            uiElement.Arrange(new Rect(point.X, point.Y, desiredSize.Width, rowInfo.Height));
            point.X += desiredSize.Width;
            // After the last column of a row, the position moves down by that row's height.
            if (i % columns != columns - 1)
            {
                continue;
            }

            point = new Point(0.0, point.Y + rowInfo.Height);
            rowIndex++;
        }

        if (Adorner != null)
        {
            Adorner.InvalidateVisual();
        }

        return finalSize;
    }

    private Size MeasureWithInfiniteWidth()
    {
        // Children are measured with no limit and keep their desired widths.
        var availableSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
        var result = new Size(0.0, 0.0);
        var count = Children.Count;
        var columns = Columns;
        var rowInfo = new RowInfo();
        var rowWidth = 0.0;
        _rowInfos.Clear();
        int i;
        for (i = 0; i < count; i++)
        {
            var uiElement = Children[i];
            uiElement.Measure(availableSize);
            var desiredSize = uiElement.DesiredSize;
            rowWidth += desiredSize.Width;
            rowInfo.Height = Math.Max(rowInfo.Height, desiredSize.Height);
            // A row closes at its last column or at the last child, so a short final row still
            // gets its own RowInfo.
            if (i % columns != columns - 1 && i != count - 1)
            {
                continue;
            }

            rowInfo.ArrangeInDesiredSize = true;
            result.Height += rowInfo.Height;
            result.Width = Math.Max(result.Width, rowWidth);
            rowWidth = 0.0;
            _rowInfos.Add(rowInfo);
            rowInfo = new RowInfo();
        }

        return result;
    }

    private Size MeasureWithFiniteWidth(Size availableSize)
    {
        var columns = Columns;
        // For example, 800 wide with 4 columns gives 200 per column, with no height limit.
        var columnSize = new Size(availableSize.Width / columns, double.PositiveInfinity);
        var result = new Size(0.0, 0.0);
        var count = Children.Count;
        RowInfo rowInfo = null;
        _rowInfos.Clear();
        int i;
        int row = 0;
        for (i = 0; i < count; i++)
        {
            var uiElement = Children[i];
            if (i % columns == 0)
            {
                rowInfo = new RowInfo();
            }

            // The first pass only adds up requested widths per row; measuring waits until the
            // modifier is known.
            rowInfo.RequestedRowWidth += columnSize.Width * GetMagnificationRatio(uiElement);
            rowInfo.ChildCount++;
            SetRow(uiElement, row);
            if (i % columns != columns - 1 && i != count - 1)
            {
                continue;
            }

            // A short last row is padded with empty columns of ratio 1 so its children do not
            // stretch to fill the row; e.g. 2 children of ratio 1 with 4 columns request 800,
            // giving modifier 1.
            if (rowInfo.ChildCount < columns)
            {
                rowInfo.RequestedRowWidth += (columns - rowInfo.ChildCount) * columnSize.Width;
            }

            _rowInfos.Add(rowInfo);
            row++;
        }

        var rowWidth = 0.0;
        var rowIndex = 0;
        for (int j = 0; j < count; j++)
        {
            if (j % columns == 0)
            {
                rowInfo = _rowInfos[rowIndex];
                // For example, ratios 2, 1, 1, 1 at 200 each request 1000, so the modifier is 0.8
                // and the widths become 320, 160, 160 and 160, which add up to 800.
                rowInfo.ChildWidthModifier = availableSize.Width / rowInfo.RequestedRowWidth;
            }

            var uiElement = Children[j];
            var width = columnSize.Width * GetMagnificationRatio(uiElement) * rowInfo.ChildWidthModifier;
            uiElement.Measure(new Size(width, columnSize.Height));
            var desiredSize = uiElement.DesiredSize;
            rowWidth += desiredSize.Width;
            // The row height is its tallest child's desired height.
            rowInfo.Height = Math.Max(rowInfo.Height, desiredSize.Height);
            if (j % columns != columns - 1 && j != count - 1)
            {
                continue;
            }

            result.Height += rowInfo.Height;
            result.Width = Math.Max(result.Width, rowWidth);
            rowWidth = 0.0;
            rowIndex++;
        }

        return result;
    }
}
