/*
 * Draws a translucent panel over an adorned element with a black rounded box centred on it that
 * holds a line of text. The dependency properties supply the panel brush and pen, the text, its
 * brush, size and typeface, and OnRender reads them on each render pass. OnRender measures the
 * text first and writes the padded result into MessageBoxSize, then centres that box within
 * DesiredSize and draws the text inside it with a fixed inset.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Threading;

namespace vsmPanel.Presentation.Controls
{
    public class AdornerControl : Adorner
    {
        #region Dependency Properties
        /// <summary>
        /// The default brush is parsed once, when the type is initialised, by BrushConverter, so
        /// every instance that leaves Color unset shares that one brush.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(AdornerControl),
            new PropertyMetadata((Brush)new BrushConverter().ConvertFromString("#A000")));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// A single default Pen instance is shared by every instance that leaves Border unset; it
        /// outlines the whole panel rectangle.
        /// </summary>
        public static readonly DependencyProperty BorderProperty =
           DependencyProperty.Register("Border", typeof(Pen), typeof(AdornerControl),
               new UIPropertyMetadata(new Pen(Brushes.Gray, 1.0)));

        public Pen Border
        {
            get { return (Pen)GetValue(BorderProperty); }
            set { SetValue(BorderProperty, value); }
        }

        public static readonly DependencyProperty OverlayedTextProperty =
           DependencyProperty.Register("OverlayedText", typeof(string), typeof(AdornerControl),
               new UIPropertyMetadata(""));

        public string OverlayedText
        {
            get { return (string)GetValue(OverlayedTextProperty); }
            set { SetValue(OverlayedTextProperty, value); }
        }

        /// <summary>
        /// Brush for the overlay text only; the rounded box behind the text is always drawn in
        /// black regardless of this or Color.
        /// </summary>
        public static readonly DependencyProperty ForeGroundProperty =
          DependencyProperty.Register("ForeGround", typeof(Brush), typeof(AdornerControl),
              new UIPropertyMetadata(Brushes.White));

        /// <summary>
        /// Gets or sets the ForeGroundProperty property.
        /// </summary>
        public Brush ForeGround
        {
            get { return (Brush)GetValue(ForeGroundProperty); }
            set { SetValue(ForeGroundProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="FontSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(Double), typeof(AdornerControl),
            new UIPropertyMetadata(10.0));

        /// <summary>
        /// Identifies the <see cref="Typeface"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TypefaceProperty =
            DependencyProperty.Register("Typeface", typeof(Typeface), typeof(AdornerControl),
            new UIPropertyMetadata(new Typeface("Verdana")));

        /// <summary>
        /// Identifies the <see cref="MessageBoxSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageBoxSizeProperty =
            DependencyProperty.Register("MessageBoxSize", typeof(Size), typeof(AdornerControl),
            new UIPropertyMetadata(new Size(200, 100)));

        /// <summary>
        /// Gets or sets the FontSize property.
        /// </summary>
        public Double FontSize
        {
            get { return (Double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Typeface property.
        /// </summary>
        public Typeface Typeface
        {
            get { return (Typeface)GetValue(TypefaceProperty); }
            set { SetValue(TypefaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MessageBoxSizeProperty property.
        /// </summary>
        public Size MessageBoxSize
        {
            // OnRender overwrites this on every pass with the measured text size plus padding, so
            // a value set from outside lasts only until the next render.
            get { return (Size)GetValue(MessageBoxSizeProperty); }
            set { SetValue(MessageBoxSizeProperty, value); }
        }
        #endregion

        /// <summary>
        /// The adorner draws over the given element only once it has been added to that element's
        /// AdornerLayer.
        /// </summary>
        public AdornerControl(UIElement adornerElement)
            : base(adornerElement)
        {
        }



        /// <summary>
        /// Drawing order matters: the panel first, then the black box, then the text, so each layer
        /// paints over the one before.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Point origin = new Point(0, 0);

            //adorner surface
            drawingContext.DrawRectangle(
                this.Color,
                Border,
                new System.Windows.Rect(origin, this.DesiredSize));

            // The text is laid out in the current UI culture, left to right, with the
            // pixels-per-dip of this visual's DPI, so it scales with the display.
            FormattedText formattedText = new FormattedText(
                this.OverlayedText,
                Thread.CurrentThread.CurrentUICulture,
                FlowDirection.LeftToRight,

                this.Typeface,

                this.FontSize,
                this.ForeGround,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // Adds 10 on each side; text measuring 80 by 14 gives a 100 by 34 box, and the text is
            // later drawn 10 in from the box's corner to match this padding.
            this.MessageBoxSize = new Size(formattedText.Width + 20, formattedText.Height + 20);

            // Centres the box in the panel: with a DesiredSize of 300 by 200 and a 100 by 34 box,
            // the origin is (100, 83); a box wider than the panel gets a negative X and overhangs
            // both sides equally.
            Point textContainerOrigin = new Point((DesiredSize.Width - MessageBoxSize.Width) / 2, (DesiredSize.Height - MessageBoxSize.Height) / 2);

            //background of the text container
            drawingContext.DrawRoundedRectangle(
                Brushes.Black,
                null,
                new Rect(textContainerOrigin, this.MessageBoxSize),
                5, 5);

            // text origin
            Point textOrigin = new Point(textContainerOrigin.X + 10, textContainerOrigin.Y + 10);

            //draw the text on the container
            drawingContext.DrawText(formattedText, textOrigin);

            base.OnRender(drawingContext);
        }
    }
}
