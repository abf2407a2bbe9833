/*
 * Scrolls two optional scroll bars by dragging with the left button or by touch manipulation. A
 * press records the pointer and captures the mouse so move events keep arriving. Each move shifts
 * the bars by the pointer's travel since the previous move, divided by the step. Reset ends the
 * drag and releases the capture.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Utilitário para poder realizar o scroll a partir do movimento do mouse ao mesmo tempo em que 
    /// segura o botão esquerdo
    /// </summary>
    public class ScrollerMouseCapture
    {
        /// <summary>
        /// int.MinValue on both axes marks that no drag is in progress; ScrollStarted compares
        /// against it.
        /// </summary>
        private readonly Point DEFAULT_POINT = new (int.MinValue, int.MinValue);

        public ScrollerMouseCapture(ScrollBar? horizontalBar, ScrollBar? verticalBar)
        {
            HorizontalStep = VerticalStep = 1;
            LastPosition = DEFAULT_POINT;

            HorizontalBar = horizontalBar;
            VerticalBar = verticalBar;
        }

        public double HorizontalStep { get; set; }
        public double VerticalStep { get; set; }
        public ScrollBar? HorizontalBar { get; }
        public ScrollBar? VerticalBar { get; }

        public Point LastPosition { get; private set; }

        public bool ScrollStarted => LastPosition != DEFAULT_POINT;

        public void MouseLeftButtonDown(MouseEventArgs e, IInputElement input)
        {
            LastPosition = e.GetPosition(input);
            Mouse.Capture(input);
        }

        public bool MouseMove(MouseEventArgs e, IInputElement input)
        {
            if (ScrollStarted)
            {
                var next_position = e.GetPosition(input);
                // Subtracting the next point from the last one moves content with the pointer.
                // Going from (100,50) to (110,45) gives (-10,5), so with a horizontal step of 2
                // the horizontal bar drops by 5 and the vertical bar rises by 5.
                var delta = LastPosition - next_position;
                LastPosition = next_position;

                SetBarValues(delta.X, delta.Y);
                
                // True tells the caller that a drag consumed the move.
                return true;
            }

            return false;
        }

        public void Reset()
        {
            LastPosition = DEFAULT_POINT;
            Mouse.Capture(null);
        }

        public void ManipulationDelta(ManipulationDeltaEventArgs e)
        {
            // Translation is negated for the same reason the mouse delta is taken as last minus
            // next.
            var next_X = -e.DeltaManipulation.Translation.X;
            var next_Y = -e.DeltaManipulation.Translation.Y;
            
            SetBarValues(next_X, next_Y);
        }
        
        private void SetBarValues(double next_X, double next_Y)
        {
            if (HorizontalBar != null)
            {
                // Steps divide the travel, so larger steps scroll less per unit moved.
                HorizontalBar.Value += next_X / HorizontalStep;
            }
            if (VerticalBar != null)
            {
                VerticalBar.Value += next_Y / VerticalStep;
            }
        }
    }
}
