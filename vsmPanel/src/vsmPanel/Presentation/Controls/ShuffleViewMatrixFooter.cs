/*
 * Draws the fixed-height footer bar with a Take button and a Reset button on its right edge and
 * forwards clicks to the bound footer view model. Both buttons are drawn whenever a context is
 * bound. They look enabled and react to hover or click only while IsPendingChanges is true. Two
 * Trigger objects hold each button's hover state: mouse movement strobes them, their Changed
 * events repaint, and OnRender reads their State to choose the border brush. Model property
 * changes repaint through the dispatcher.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Lanrotor.Common.Extensions;
using vsmPanel.Presentation.Controls.Shuffle.ViewModel;
using Trigger = vsmPanel.Presentation.Controls.Shuffle.ViewModel.Trigger;

namespace vsmPanel.Presentation.Controls
{
    public sealed class ShuffleViewMatrixFooter : ShuffleViewMatrixBase
    {
        #region--DependencyProperty--------------------------------------------------
        public static readonly DependencyProperty FooterContextProperty;
        #endregion

        #region--Members-------------------------------------------------------------
        /// <summary>
        /// Hover state of each button. It is strobed by mouse movement and read in OnRender.
        /// </summary>
        private readonly Trigger _triggerTake;
        private readonly Trigger _triggerUndo;
        private int _textSize = 16;
        private double _buttonWidth = 60;
        /// <summary>
        /// Hovered buttons get a LightGray border. Otherwise the border uses the same WhiteSmoke as
        /// the button fill, so it does not show.
        /// </summary>
        private readonly SolidColorBrush _brushBorderButtonHovered = Brushes.LightGray;
        private readonly SolidColorBrush _brushBorderButton = Brushes.WhiteSmoke;
        #endregion

        #region--cor------------------------------------------------------------------
        static ShuffleViewMatrixFooter()
        {
            // The changed callback subscribes to the new view model so that its property changes
            // repaint the footer.
            FooterContextProperty = DependencyProperty.Register(nameof(FooterContext), typeof(IFooterViewModel), typeof(ShuffleViewMatrixFooter), new PropertyMetadata(OnFooterContextPropertyChanged));
        }
        public ShuffleViewMatrixFooter()
        {
            // Handlers are attached here, so every later Strobe call can cause a repaint through
            // _triggerTake_Changed and _triggerUndo_Changed.
            _triggerTake = new Trigger();
            _triggerTake.Changed += _triggerTake_Changed;
            _triggerUndo = new Trigger();
            _triggerUndo.Changed += _triggerUndo_Changed;
        }
        #endregion

        #region--Interface------------------------------------------------------------
        public IFooterViewModel FooterContext
        {
            get => GetValue(FooterContextProperty) as IFooterViewModel;
            set => SetValue(FooterContextProperty, value);
        }
        #endregion

        #region--Event----------------------------------------------------------------
        private static void OnFooterContextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShuffleViewMatrixFooter)?.OnFooterContextPropertyChanged(e.NewValue as IFooterViewModel);
        }
        private void OnFooterContextPropertyChanged(IFooterViewModel footerViewModel)
        {
            if (footerViewModel != null)
                footerViewModel.PropertyChanged += FooterViewModel_PropertyChanged;
        }
        private void FooterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateVisualBeginInvoke();
        }

        private void _triggerUndo_Changed(object sender, System.EventArgs e)
        {
            InvalidateVisual();
        }

        private void _triggerTake_Changed(object sender, System.EventArgs e)
        {
            InvalidateVisual();
        }
        #endregion

        #region--Proted---------------------------------------------------------------
        protected override double RenderWidth => ActualWidth;
        /// <summary>
        /// Fixed 45-pixel bar. Width follows the laid-out ActualWidth, so the buttons stay pinned
        /// to the right edge when the bar is resized.
        /// </summary>
        protected override double RenderHeight => 45;
        protected override void OnRender(DrawingContext drawingContext)
        {            
            base.OnRender(drawingContext);

            // With no context, only the base rendering is drawn, with no background or buttons.
            if (FooterContext == null)
                return;

            var width = RenderWidth;
            var height = RenderHeight;
            var rectTake = TakeButtonRect();
            var rectUndo = UndoButtonRect();
            var borderBrushTake = _brushBorderButton;
            var borderBrushUndo = _brushBorderButton;
            // With no pending changes, the text is drawn in the font colour at alpha 95, which
            // makes the buttons look disabled.
            var fontBrushCurrent = FooterContext.IsPendingChanges
                ? FontBrush
                : GetDisabledBrushButton(((SolidColorBrush)FontBrush).Color);

            drawingContext.DrawRoundedRectangle(Background, null, new Rect(0, 0, width, height), CornerRadius, CornerRadius);

            //Button
            if (FooterContext.IsPendingChanges)
            {
                if (_triggerTake.State)
                    borderBrushTake = _brushBorderButtonHovered;

                if (_triggerUndo.State)
                    borderBrushUndo = _brushBorderButtonHovered;
            }

            RenderButtonMouseMove(drawingContext, rectTake, borderBrushTake, _brushBorderButton);
            RenderButtonMouseMove(drawingContext, rectUndo, borderBrushUndo, _brushBorderButton);

            //Text
            DrawButtonText("Take", drawingContext, rectTake, fontBrushCurrent);
            DrawButtonText("Reset", drawingContext, rectUndo, fontBrushCurrent);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Clicks are ignored entirely unless there are pending changes.
            if (FooterContext?.IsPendingChanges != true)
                return;


            var rectTake = TakeButtonRect();
            var rectUndo = UndoButtonRect();

            var ptMouse = e.GetPosition(this);            
            // The two rectangles do not overlap, so at most one of these branches runs per click.
            if (rectTake.Contains(ptMouse))
            {
                FooterContext?.Take();
                InvalidateVisual();
            }

            if (rectUndo.Contains(ptMouse))
            {
                FooterContext?.Undo();
                InvalidateVisual();
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var pt = e.GetPosition(this);
            // Each trigger is strobed on every move with whether the mouse is inside its button.
            _triggerTake.Strobe(TakeButtonRect().Contains(pt));
            _triggerUndo.Strobe(UndoButtonRect().Contains(pt));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Clearing both triggers on leave drops any hover border left over from the last move.
            _triggerTake.Strobe(false);
            _triggerUndo.Strobe(false);
        }
        #endregion

        #region--Priv-----------------------------------------------------------------

        private void DrawButtonText(string text, DrawingContext drawingContext, Rect buttonRect, Brush textBrush)
        {
            // The point's X is the button centre because the text is centre-aligned. Y is the
            // button centre minus half the text size. With the 27-pixel buttons at y = 9, the text
            // starts at 22.5 − 8 = 14.5.
            drawingContext.DrawText(
                NewFormattedText(text, _textSize, TextAlignment.Center, null, textBrush),
                new Point(
                    buttonRect.X + buttonRect.Width * 0.5,
                    buttonRect.Y + buttonRect.Height * 0.5 - _textSize / 2));
        }
        /// <summary>
        /// Keeps the colour's RGB and sets alpha to 95 out of 255.
        /// </summary>
        private static SolidColorBrush GetDisabledBrushButton(Color color)
        {
            return new SolidColorBrush(
                new Color
                {
                    A = 95,
                    R = color.R,
                    G = color.G,
                    B = color.B,
                });
        }

        private Rect TakeButtonRect()
        {
            return GetButtonRect(RenderWidth);
        }
        /// <summary>
        /// The Reset button sits immediately left of Take because its right edge is Take's left
        /// edge.
        /// </summary>
        private Rect UndoButtonRect()
        {
            return GetButtonRect(TakeButtonRect().Left);
        }
        /// <summary>
        /// Builds a button ending 8 pixels left of the given right edge. Height is the smaller of
        /// 36 and RenderHeight − 18, which is 27 for the 45-pixel bar, and the button is centred
        /// vertically at y = 9. With ActualWidth 300, Take spans x 232 to 292 and Reset spans x 164
        /// to 224.
        /// </summary>
        private Rect GetButtonRect(double right)
        {
            var height = System.Math.Min(36, RenderHeight - 8 - 10);
            return new Rect(
                right - 8 - _buttonWidth,
                (RenderHeight - height) * 0.5,
                _buttonWidth,
                height
            );
        }     
        #endregion
    }
}
