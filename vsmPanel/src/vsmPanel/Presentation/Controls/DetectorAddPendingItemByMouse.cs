/*
 * Tells a click from a drag. MouseDown stores the press point, and MouseUp raises IsRequestAdd
 * only if that point lies within a 5-unit box around the release point. MouseMove clears the flag,
 * so it has to be read right after MouseUp.
 */
namespace vsmPanel.Presentation.Controls
{
    public class DetectorAddPendingItemByMouse
    {
        private readonly double _ignoreWidth;
        private readonly double _ignoreHeight;

        private System.Windows.Point _pDown;

        public DetectorAddPendingItemByMouse()
        {
            _ignoreWidth = 5;
            _ignoreHeight = 5;
        }

        public bool IsRequestAdd { get; private set; }

        public void MouseDown(System.Windows.Point position)
        {
            IsRequestAdd = false;

            _pDown = position;
        }

        public void MouseUp(System.Windows.Point position)
        {
            if (GetIgnoreZone(position).Contains(_pDown))
            {
                IsRequestAdd = true;
            }
        }

        public void MouseMove(System.Windows.Point position)
        {
            IsRequestAdd = false;
        }

        /// <summary>
        /// Example: a release at (14,14) gives the box x 9–19, y 9–19. A press at (10,10) is inside
        /// it, edges included; a press at (10,8) is not.
        /// </summary>
        public System.Windows.Rect GetIgnoreZone(System.Windows.Point p)
        {
            return new System.Windows.Rect(p.X - _ignoreWidth, p.Y - _ignoreHeight, _ignoreWidth * 2, _ignoreHeight * 2);
        }
    }
}
