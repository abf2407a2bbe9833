/*
 * Draws a translucent rectangle outline over an adorned element to mark a selection. DrawRect
 * stores the rectangle and Clear removes it, and each forces a re-render. OnRender draws only
 * while a rectangle is stored.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls
{
    internal class SignalListSelectionAdorner : Adorner
    {
        public const int SelectionBorderWidth = 4;
        private Rect? _rect;

        public SignalListSelectionAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        public void DrawRect(Rect rect)
        {
            _rect = rect;

            InvalidateVisual();
        }

        public void Clear()
        {
            _rect = null;

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (_rect is not null)
            {
                static Brush CloneFrozenBrushWithOpacity(Brush frozenBrush, double opacity)
                {
                    Brush clonedBrush = frozenBrush.Clone();

                    clonedBrush.Opacity = opacity;

                    clonedBrush.Freeze();

                    return clonedBrush;
                };

                // Brushes.Black is frozen and cannot take an Opacity change, so it is cloned, set
                // to 0.1 opacity and frozen again; a new brush and pen are built on every render.
                Brush opacityHackBrush = CloneFrozenBrushWithOpacity(Brushes.Black, 0.1);

                // The pen is centered on the rectangle's edge, so with a width of 4, 2 units fall
                // inside the rectangle and 2 outside.
                Pen pen = new Pen(opacityHackBrush, SignalListSelectionAdorner.SelectionBorderWidth) { DashStyle = DashStyles.Solid };

                dc.DrawRectangle(null, pen, _rect.Value);
            }
        }
    }
}
