/*
 * Draws one scheduled occurrence as a bar whose inner block marks the event and whose side margins
 * show pre-roll and post-roll time. The scheduling panel calls OnMeasuredBySchedulingPanel with
 * the slot's left and right positions. That call caches the node from DataContext, the margin
 * widths and the collapsed, actions and modified flags, then asks for a repaint. OnRender reads
 * only that cached state and the brush properties, so nothing is drawn until the panel has made
 * that call with an OccurrenceNode as DataContext. Expanded nodes get a bevelled outline, an
 * optional modified icon and a selection ring, while collapsed nodes get only a faint fill.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static vsmPanel.Presentation.Controls.SchedulingBar;
using vsmPanel.Data;
using vsmPanel.Presentation.Panels;

namespace vsmPanel.Presentation.Controls
{
    public class OccurrenceNodeVisual : FrameworkElement
    {
        #region Properties

        /// <summary>
        /// Fill of the event block between the pre-roll and post-roll margins. HasActions
        /// overwrites it with gray when the event has no actions, and clearing it again falls back
        /// to any style or default value.
        /// </summary>
        public static readonly DependencyProperty InnerBackgroundProperty = DependencyProperty.Register(
        "InnerBackground",
        typeof(Brush),
        typeof(OccurrenceNodeVisual),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush InnerBackground
        {
            get { return (Brush)GetValue(InnerBackgroundProperty); }
            set { SetValue(InnerBackgroundProperty, value); }
        }

        /// <summary>
        /// Fill of the whole slot, pre-roll and post-roll included, drawn under the inner block.
        /// </summary>
        public static readonly DependencyProperty OuterBackgroundProperty = DependencyProperty.Register(
        "OuterBackground",
        typeof(Brush),
        typeof(OccurrenceNodeVisual),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush OuterBackground
        {
            get { return (Brush)GetValue(OuterBackgroundProperty); }
            set { SetValue(OuterBackgroundProperty, value); }
        }

        /// <summary>
        /// Reuses the text foreground property; here it only colours the dotted border of the inner
        /// block.
        /// </summary>
        public new static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(
            typeof(OccurrenceNodeVisual),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public new Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// There is no AffectsRender flag here: the repaint on change comes from the SetSelected
        /// setter that the callback forwards to.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(OccurrenceNodeVisual),
            new FrameworkPropertyMetadata(false, IsSelectedPopertyChangedCallback));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void IsSelectedPopertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OccurrenceNodeVisual)obj).SetSelected = (bool)e.NewValue;
        }


        /// <summary>
        /// Mirrors IsSelected into _isSelected, which OnRender reads, and invalidates only on a
        /// real change, so repeated equal assignments cause no repaint.
        /// </summary>
        public bool SetSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    InvalidateVisual();
                }
            }
        }

        #endregion


        /// <summary>
        /// The selection brush is built once per instance: a vertical gradient that is light at the
        /// top and bottom edges and dark in the middle.
        /// </summary>
        public OccurrenceNodeVisual()
        {
            var gradientStops = new[]
            {
                new GradientStop(Color.FromRgb(68, 85, 255), 0.0),
                new GradientStop(Color.FromRgb(0, 17, 136), 0.5),
                new GradientStop(Color.FromRgb(68, 85, 255), 1.0)
            };
            _selectionBrush =
                new LinearGradientBrush(
                                        new GradientStopCollection(gradientStops),
                                        new Point(0.5, 0.0),
                                        new Point(0.5, 1.0)
                                       );
        }


        #region Methods

        /// <summary>
        /// The panel calls this during its measure pass with the slot's pixel edges. It must run
        /// before OnRender can draw anything, and again whenever the times or flags change.
        /// </summary>
        public void OnMeasuredBySchedulingPanel(SchedulingPanel panel, double left, double right, bool isCollapsed)
        {
            // A DataContext that is not an OccurrenceNode leaves _node null, so OnRender draws
            // nothing; IsCollapsed is still applied.
            _node = DataContext as OccurrenceNode;
            IsCollapsed = isCollapsed;
            if (_node != null)
            {
                // Pre-roll width is the gap between the slot's left edge and the event start,
                // post-roll the gap between the event end and the slot's right edge. The slot
                // follows a modified occurrence, so its net (modified) times are used here too.
                var nodeLeft = SchedulingPanel.TimeToPosition(_node.NetBegin, panel);
                var nodeRight = SchedulingPanel.TimeToPosition(_node.NetEnd, panel);
                // Example: a slot from 100 to 300 with the event at 130..260 gives pre-roll 30 and
                // post-roll 40, so with a 200-pixel render width the inner block spans x 30 to
                // 160.
                _prerollWidth = nodeLeft - left;
                _postrollWidth = right - nodeRight;
                // Order matters: IsModified runs after HasActions and, when true, sets HasActions
                // back to false, so a modified occurrence is drawn gray even if its event has
                // actions.
                HasActions = _node.Event.Actions.Any();
                IsModified = _node.Modified != null;
                InvalidateVisual();
            }
        }


        protected override void OnRender(DrawingContext dc)
        {
            if (_node == null)
                return;

            if (!IsCollapsed)
            {
                var outerRect = new Rect(RenderSize);
                // Math.Abs keeps the width non-negative, as Rect requires, when the two margins
                // together exceed the render width.
                var innerRect = new Rect(outerRect.X + _prerollWidth, outerRect.Y, Math.Abs(outerRect.Width - _prerollWidth - _postrollWidth), outerRect.Height);
                // The bevel is 8 pixels, shrunk to the full width on bars narrower than that.
                var cornerSize = Math.Min(8, outerRect.Width);
                var guidelineSet = new GuidelineSet();
                var geometry = new StreamGeometry();

                // The outline runs from the top-left corner down, along the bottom, diagonally
                // across the bevelled bottom-right corner and up the right side; isClosed joins it
                // back along the top.
                using (var context = geometry.Open())
                {
                    context.BeginFigure(outerRect.Location, isFilled: true, isClosed: true);

                    // Guidelines offset by 0.5 put one-pixel strokes on pixel centres, so they
                    // render sharp instead of blurred across two pixels.
                    guidelineSet.GuidelinesX.Add(outerRect.Location.X + 0.5);
                    guidelineSet.GuidelinesX.Add(outerRect.Location.Y + 0.5);

                    context.LineTo(new Point(outerRect.X, outerRect.Bottom), isStroked: true, isSmoothJoin: true);
                    guidelineSet.GuidelinesX.Add(outerRect.X + 0.5);
                    guidelineSet.GuidelinesY.Add(outerRect.Bottom + 0.5);
                    context.LineTo(new Point(outerRect.Right - cornerSize, outerRect.Bottom), isStroked: true, isSmoothJoin: true);
                    guidelineSet.GuidelinesX.Add(outerRect.Right - cornerSize + 0.5);
                    guidelineSet.GuidelinesY.Add(outerRect.Bottom + 0.5);
                    context.LineTo(new Point(outerRect.Right, outerRect.Bottom - cornerSize), isStroked: true, isSmoothJoin: true);
                    guidelineSet.GuidelinesX.Add(outerRect.Right + 0.5);
                    guidelineSet.GuidelinesY.Add(outerRect.Bottom - cornerSize + 0.5);
                    context.LineTo(new Point(outerRect.Right, outerRect.Y), isStroked: true, isSmoothJoin: true);
                    guidelineSet.GuidelinesX.Add(outerRect.Right + 0.5);
                    guidelineSet.GuidelinesY.Add(outerRect.Y + 0.5);
                }

                geometry.Freeze();

                var blackPen = new Pen(Brushes.Black, 1);
                var foregroundPen = new Pen(Foreground, 1) {DashStyle = DashStyles.Dot};
                var innerGuidelineSet = new GuidelineSet();
                innerGuidelineSet.GuidelinesX.Add(outerRect.Left + 0.5);
                innerGuidelineSet.GuidelinesX.Add(outerRect.Right + 0.5);
                innerGuidelineSet.GuidelinesY.Add(outerRect.Top + 0.5);
                innerGuidelineSet.GuidelinesY.Add(outerRect.Bottom + 0.5);
                innerGuidelineSet.GuidelinesX.Add(innerRect.Left + 0.5);
                innerGuidelineSet.GuidelinesX.Add(innerRect.Right + 0.5);
                innerGuidelineSet.GuidelinesY.Add(innerRect.Top + 0.5);
                innerGuidelineSet.GuidelinesY.Add(innerRect.Bottom + 0.5);

                // The clip keeps both fills inside the bevelled shape. The two Pops remove the
                // guideline set and then the clip, in reverse push order.
                dc.PushClip(geometry);
                dc.PushGuidelineSet(innerGuidelineSet);
                dc.DrawRectangle(OuterBackground, pen: null, rectangle: outerRect);
                // The dotted foreground border marks where the event itself begins and ends inside
                // the slot.
                dc.DrawRectangle(InnerBackground, foregroundPen, innerRect);
                dc.Pop();
                dc.Pop();

                dc.PushGuidelineSet(guidelineSet);
                // Occurrences assigned to another channel get a dashed outline instead of the
                // solid one.
                if (_node.IsAssignedToOtherChannel)
                {
                    var pen = new Pen(Brushes.Black, 1) {DashStyle = DashStyles.Dash};
                    dc.DrawGeometry(brush: null, pen: pen, geometry: geometry);
                }
                else
                {
                    dc.DrawGeometry(brush: null, pen: blackPen, geometry: geometry);
                }
                dc.Pop();

                if (IsModified)
                {
                    // The icon is decoded at 9 by 8 pixels and frozen. It sits 9 pixels in from
                    // the inner block's right edge and 16 below its top.
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = s_modifiedImageUri;
                    image.DecodePixelWidth = 9;
                    image.DecodePixelHeight = 8;
                    image.EndInit();
                    image.Freeze();
                    var location = new Point(innerRect.Right - 9, innerRect.Top + 16);
                    var imageSize = new Size(image.DecodePixelWidth, image.DecodePixelHeight);
                    dc.DrawImage(image, new Rect(location, imageSize));
                }

                if (_isSelected)
                {
                    // The selection ring follows the same outline one pixel outside it on every
                    // side, stroked 4 pixels wide with the gradient brush.
                    var selectedGeometry = new StreamGeometry();

                    using (var context = selectedGeometry.Open())
                    {
                        context.BeginFigure(new Point(outerRect.X - 1, outerRect.Y - 1), isFilled: false, isClosed: true);
                        context.LineTo(new Point(outerRect.X - 1, outerRect.Bottom + 1), isStroked: true, isSmoothJoin: true);
                        context.LineTo(new Point(outerRect.Right - cornerSize + 1, outerRect.Bottom + 1), isStroked: true, isSmoothJoin: true);
                        context.LineTo(new Point(outerRect.Right + 1, outerRect.Bottom - cornerSize + 1), isStroked: true, isSmoothJoin: true);
                        context.LineTo(new Point(outerRect.Right + 1, outerRect.Y - 1), isStroked: true, isSmoothJoin: true);
                    }

                    selectedGeometry.Freeze();

                    var pen = new Pen(_selectionBrush, 4);
                    dc.DrawGeometry(brush: null, pen: pen, geometry: selectedGeometry);
                }
            }
            else
            {
                // Collapsed nodes draw only a fill: the InnerBackground colour at alpha 60 out of
                // 255, with no outline, icon or selection ring.
                var rect = new Rect(RenderSize);
                var pureColor = (InnerBackground as SolidColorBrush).Color;
                var brush = new SolidColorBrush(Color.FromArgb(60, pureColor.R, pureColor.G, pureColor.B));
                dc.DrawRectangle(brush, pen: null, rectangle: new Rect(rect.Location, new Size(rect.Width, rect.Height)));
            }
        }

        #endregion


        #region Private methods
        /// <summary>
        /// Setting false puts local gray values on both backgrounds. Setting true clears those
        /// local values so a style or binding can supply the colours again.
        /// </summary>
        private bool HasActions
        {
            get { return _hasActions; }
            set
            {
                _hasActions = value;
                if (!_hasActions)
                {
                    InnerBackground = new SolidColorBrush(Colors.Gray);
                    OuterBackground = new SolidColorBrush(Color.FromArgb(64, 80, 80, 80));
                }
                else
                {
                    ClearValue(InnerBackgroundProperty);
                    ClearValue(OuterBackgroundProperty);
                }
            }
        }
        #endregion


        #region Private fields
        /// <summary>
        /// Overrides the default style key so the theme style declared for this type applies.
        /// </summary>
        static OccurrenceNodeVisual()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(OccurrenceNodeVisual),
                new FrameworkPropertyMetadata(typeof(OccurrenceNodeVisual)));
        }


        private double _prerollWidth;
        private double _postrollWidth;
        private bool _isCollapsed;
        /// <summary>
        /// Collapsed nodes are excluded from hit testing, so clicks reach whatever lies beneath
        /// them.
        /// </summary>
        private bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                _isCollapsed = value;
                IsHitTestVisible = !_isCollapsed;
            }
        }

        /// <summary>
        /// OnMeasuredBySchedulingPanel caches this from DataContext; null means nothing is
        /// rendered.
        /// </summary>
        public OccurrenceNode _node;

        private bool _hasActions;
        private bool _isSelected;
        private bool _isModified;
        /// <summary>
        /// OnRender reads this to decide whether to draw the modified icon.
        /// </summary>
        private bool IsModified
        {
            get { return _isModified; }
            set
            {
                _isModified = value;
                if (_isModified)
                    HasActions = false;
            }
        }


        private LinearGradientBrush _selectionBrush;
        /// <summary>
        /// A pack URI that resolves to an image resource compiled into the application assembly.
        /// </summary>
        private static Uri s_modifiedImageUri = new Uri("pack://application:,,,/Resources/Icons/ModifiedEvent.png", UriKind.Absolute);
        #endregion
    }
}
