/*
 * Lays its children out in one row from left to right, sized to their natural widths and to the
 * tallest child. Children whose right edge, plus a margin of 3, would pass ParentWidth are hidden.
 * A change of ParentWidth forces a new arrange pass.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace vsmPanel.Presentation.Controls;

class CellPanel : Panel
{
  public double ParentWidth
  {
    get => (double)GetValue(ParentWidthProperty);
    set => SetValue(ParentWidthProperty, value);
  }
  /// <summary>
  /// With the default NaN, the comparison in ArrangeOverride is always false, so every child stays
  /// visible until a width is set.
  /// </summary>
  public static readonly DependencyProperty ParentWidthProperty = DependencyProperty.Register("ParentWidth", typeof(double), typeof(CellPanel), new FrameworkPropertyMetadata(double.NaN, OnParentWidthPropertyChanged));

  private static void OnParentWidthPropertyChanged(object obj, DependencyPropertyChangedEventArgs e)
  {
    var panel = (CellPanel)obj;

    if (e.OldValue != e.NewValue)
    {
      panel.InvalidateArrange();
      panel.UpdateLayout();
    }
  }

  protected override Size MeasureOverride(Size availableSize)
  {
    var s = new Size();

    // An infinite width makes each child report its natural width instead of a share of the space.
    availableSize.Width = double.PositiveInfinity;

    foreach (UIElement child in base.Children)
      if (child != null)
      {
        child.Measure(availableSize);
        s.Height = Math.Max(s.Height, child.DesiredSize.Height);
        s.Width += child.DesiredSize.Width;
      }

    return s;
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    var x = 0.0;

    foreach (UIElement child in base.Children)
      if (child != null)
      {
        child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));

        // Example: with ParentWidth 100 and a child of width 18 at x 80, the sum is 80 + 18 + 3 =
        // 101, so the child is hidden. Hidden still keeps its slot, so the children after it do
        // not shift.
        if ((x + child.DesiredSize.Width + 3) > this.ParentWidth)
          child.Visibility = Visibility.Hidden;
        else
          child.Visibility = Visibility.Visible;

        x += child.DesiredSize.Width;
      }

    return finalSize;
  }
}
