/*
 * Stacks channel label items top to bottom and sizes each from the ChannelDescription it shows: 10
 * units tall when collapsed, otherwise its ChannelHeight. The measure pass also numbers the label
 * visual inside each item's template and flags the last one. The arrange pass then places the
 * children using the same height rule, so the two passes must stay in step. A double click forces
 * a new measure, so a changed collapse state is picked up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vsmPanel.Presentation.Panels;

public class ChannelLabelPanel : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        // The panel always asks for a width of 20, whatever its children want; the height starts
        // at zero and grows by one channel height per counted label.
        var size = new Size(20, 0.0);
        // This counts every child, skipped ones included, so IsLastLabel can only become true if
        // no earlier child was skipped.
        var lastIndex = Children.Count - 1;
        var labelIndex = 0;
        foreach (UIElement uiElement in Children)
        {
            if (uiElement == null)
            {
                continue;
            }

            // Every non-null child is measured, even one that adds no height below.
            uiElement.Measure(availableSize);
            if (uiElement is not ListBoxItem listBoxItem)
            {
                continue;
            }

            // Only list items whose template holds a label visual under this name, with a
            // ChannelDescription as its data context, get an index and add height.
            if (listBoxItem.Template.FindName("PART_ChannelLabelVisual",
                    listBoxItem) is not Controls.SchedulingBarChannelLabelVisual schedulingBarChannelLabelVisual)
            {
                continue;
            }

            if (schedulingBarChannelLabelVisual.DataContext is not Controls.ChannelDescription
                channelDescription)
            {
                continue;
            }

            schedulingBarChannelLabelVisual.Index = labelIndex;
            schedulingBarChannelLabelVisual.IsLastLabel = labelIndex == lastIndex;
            labelIndex++;
            if (channelDescription.IsCollapsed)
            {
                // For example, a collapsed channel plus channels of height 30 and 40 give 10 + 30
                // + 40 = 80.
                size.Height += 10.0;
            }
            else
            {
                size.Height += channelDescription.ChannelHeight;
            }
        }

        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var top = 0.0;
        foreach (UIElement uiElement in Children)
        {
            if (uiElement == null)
            {
                continue;
            }

            if (uiElement is not Control control)
            {
                continue;
            }

            // Here the child's own DataContext decides the height, whereas measure read it from
            // the label visual inside the template.
            if (control.DataContext is not Controls.ChannelDescription channelDescription)
            {
                continue;
            }

            double channelHeight = 0.0;
            if (channelDescription.IsCollapsed)
            {
                channelHeight = 10.0;
            }
            else
            {
                channelHeight = channelDescription.ChannelHeight;
            }

            // Each child spans the full width and sits directly below the previous one.
            uiElement.Arrange(new Rect(0.0, top, finalSize.Width, channelHeight));
            top += channelHeight;
        }

        return finalSize;
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // A double click re-runs measure and then arrange, so heights are read again from the
        // collapse state.
        if (e.ClickCount == 2)
        {
            InvalidateMeasure();
        }

        // The click is left unhandled so it still reaches the item underneath.
        e.Handled = false;
    }
}
