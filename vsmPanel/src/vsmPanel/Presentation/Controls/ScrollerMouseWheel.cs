/*
 * Maps each wheel event to one SmallChange on a scroll bar and reports which bar moved. The bar is
 * horizontal while Shift alone is held and vertical otherwise.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Utilitário para poder realizar o scroll a partir do movimento do mouse wheel
    /// </summary>
    public class ScrollerMouseWheel
    {
        public ScrollerMouseWheel(ScrollBar? horizontalBar, ScrollBar? verticalBar)
        {
            HorizontalBar = horizontalBar;
            VerticalBar = verticalBar;
        }

        public ScrollBar? HorizontalBar { get; }
        public ScrollBar? VerticalBar { get; }

        public ScrollDimension MouseWheel(MouseWheelEventArgs e)
        {
            // The comparison is exact, so Shift combined with Ctrl or Alt goes to the vertical
            // branch.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (HorizontalBar != null)
                {
                    NewMethod(e, HorizontalBar);
                    return ScrollDimension.Horizontal;
                }
            }
            else
            {
                if (VerticalBar != null)
                {
                    NewMethod(e, VerticalBar);
                    return ScrollDimension.Vertical;
                }
            }

            // Reached when the chosen bar is null; with Shift held and no horizontal bar, the
            // vertical bar is not tried.
            return ScrollDimension.None;
        }

        private void NewMethod(MouseWheelEventArgs e, ScrollBar scrollBar)
        {
            // A positive delta lowers the value and anything else raises it, always by one
            // SmallChange whatever the delta's size; a zero delta also raises it.
            if (e.Delta > 0)
            {
                scrollBar.Value -= scrollBar.SmallChange;
                return;
            }

            scrollBar.Value += scrollBar.SmallChange;
        }
    }
}
