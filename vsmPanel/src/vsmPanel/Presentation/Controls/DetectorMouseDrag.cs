/*
 * Decides when a pointer has moved far enough from its down position to count as a drag.
 * ButtonDown records the point, Move sets IsDragging once either axis moves farther than Size (5×5
 * by default), and Reset clears both.
 */
namespace vsmPanel.Presentation.Controls {
    using System;
    using System.Windows;

    public class DetectorMouseDrag
	{
        public DetectorMouseDrag() : this(new Size(5, 5))
		{
		}

		public DetectorMouseDrag(Size area) {
            Size = area;
			Reset();
		}

		public bool IsDragging { private set; get; }
		public Size Size { private set; get; }

        public void ButtonDown(Point position)
        {
            _downPosition = position;
        }

        public void Move(Point position)
        {
            if (!_downPosition.HasValue) return;

            var deltaX = (_downPosition.Value.X - position.X);
            var deltaY = (_downPosition.Value.Y - position.Y);

            // The comparison is strict: with the default size, a move of exactly 5 along an axis
            // is not a drag, but 5.1 is.
            if (System.Math.Abs(deltaX) > Size.Width || System.Math.Abs(deltaY) > Size.Height)
            {
                IsDragging = true;
            }
		}

		public void Reset()
		{
			_downPosition = null;
			IsDragging = false;
        }


        private Point? _downPosition;
    }
}
