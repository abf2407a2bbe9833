/*
 * A WPF user control that draws a link arrow into the XAML-defined arrowPath and adds hover and
 * selection behaviour around it. RenderArrow rebuilds the geometry from ActualWidth and
 * ArrowDirection and chooses a style from IsStrong; it runs on Loaded, on resize and when either
 * property changes. Entering the control brightens a shine ellipse and starts a timer whose tick
 * raises MouseHover; leaving dims it and stops the timer. ZoomTo animates the control's height
 * and, while enlarged, shows a selection grid whose insert and disconnect widgets raise their
 * events when clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using vsmPanel.Lib.Controls.Wpf;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Interaction logic for VisualLinkArrow.xaml
/// </summary>
public partial class VisualLinkArrow : UserControl
{
    public enum EArrowDirection
    {
        Right,
        Left,
        Double
    }

    /// <summary>
    /// A direction change redraws at once through ArrowDirectionChanged, with no IsLoaded check.
    /// </summary>
    public static readonly DependencyProperty ArrowDirectionProperty =
        DependencyProperty.Register(nameof(ArrowDirection), typeof(EArrowDirection), typeof(VisualLinkArrow),
            new UIPropertyMetadata(EArrowDirection.Right, ArrowDirectionChanged));

    public static readonly DependencyProperty IsInteractiveProperty = DependencyProperty.Register(
        nameof(IsInteractive), typeof(bool), typeof(VisualLinkArrow),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Redraws only after load, because OnLoaded draws the first arrow; the coerce callback passes
    /// the value through unchanged.
    /// </summary>
    public static readonly DependencyProperty IsStrongProperty = DependencyProperty.Register(
        nameof(IsStrong), typeof(bool), typeof(VisualLinkArrow),
        new FrameworkPropertyMetadata(default(bool),
            (obj, e) =>
            {
                var control = (VisualLinkArrow)obj;

                // Force arrow rerender
                if (control.IsLoaded) control.RenderArrow();
            }, (obj, value) => { return (bool)value; }));

    /// <summary>
    /// Built disabled with a 500 ms period; OnMouseEnter starts it, and OnMouseLeave or its own
    /// tick stops it.
    /// </summary>
    readonly DispatcherTimerTick _hoverTimer;
    /// <summary>
    /// Length of the grow and shrink animations of the insert and disconnect widgets.
    /// </summary>
    readonly Duration ActionWidgetAnimationDuration = new(TimeSpan.FromMilliseconds(150));

    public VisualLinkArrow()
    {
        InitializeComponent();
        _hoverTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(500), hoverTimer_Tick);
        _hoverTimer.IsEnabled = false;

        Loaded += OnLoaded;
    }

    public EArrowDirection ArrowDirection
    {
        get { return (EArrowDirection)GetValue(ArrowDirectionProperty); }
        set { SetValue(ArrowDirectionProperty, value); }
    }

    static void ArrowDirectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var control = (VisualLinkArrow)obj;
        control.RenderArrow();
    }

    public bool IsInteractive
    {
        get { return (bool)GetValue(IsInteractiveProperty); }
        set { SetValue(IsInteractiveProperty, value); }
    }

    public bool IsStrong
    {
        get { return (bool)GetValue(IsStrongProperty); }
        set { SetValue(IsStrongProperty, value); }
    }

    public bool IsEnlarged { get; private set; }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Keeps the shine ellipse a circle as tall as the control.
        shineEllipse.Width = shineEllipse.Height = sizeInfo.NewSize.Height;

        // Before load there is nothing drawn yet; OnLoaded draws the first arrow.
        if (IsLoaded) RenderArrow();
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
        RenderArrow();
    }

    /// <summary>
    /// All shapes assume a 20-unit tall drawing centred on y = 10, with heads spanning y 2 to 18;
    /// secondArrowLoc = width - 14 is where the right-hand head begins. Example, width 100:
    /// secondArrowLoc is 86, so the right head is the triangle (86,2), (99,10), (86,18).
    /// </summary>
    void RenderArrow()
    {
        var width = ActualWidth;
        var secondArrowLoc = width - 14;
        Geometry geometry = null;
        // For a value outside the three named directions, geometry stays null and the path shows
        // nothing.
        switch (ArrowDirection)
        {
            // A dot of radius 3 at x 5 marks the start, the shaft runs from x 7 to the head, and
            // the closed head ends one unit inside the right edge.
            case EArrowDirection.Right:
            {
                var pathGeometry = new PathGeometry(new[]
                {
                    new PathFigure
                    {
                        StartPoint = new Point(7, 10),
                        Segments =
                        {
                            new LineSegment(new Point(secondArrowLoc, 10), true)
                        }
                    },
                    new PathFigure
                    {
                        StartPoint = new Point(secondArrowLoc, 2),
                        IsClosed = true,
                        Segments =
                        {
                            new LineSegment(new Point(width - 1, 10), true),
                            new LineSegment(new Point(secondArrowLoc, 18), true)
                        }
                    }
                });

                var measureGroup = new GeometryGroup();
                measureGroup.Children.Add(new EllipseGeometry(new Point(5, 10), 3, 3));
                measureGroup.Children.Add(pathGeometry);

                geometry = measureGroup;
                break;
            }
            // Mirror of Right: the head spans x 1 to 11 on the left, the shaft runs from x 11 to
            // the full width, and the dot sits at secondArrowLoc.
            case EArrowDirection.Left:
            {
                var pathGeometry = new PathGeometry(new[]
                {
                    new PathFigure
                    {
                        StartPoint = new Point(11, 2),
                        Segments =
                        {
                            new LineSegment(new Point(11, 18), true),
                            new LineSegment(new Point(1, 10), true)
                        }
                    },
                    new PathFigure
                    {
                        StartPoint = new Point(11, 10),
                        IsClosed = true,
                        Segments =
                        {
                            new LineSegment(new Point(width, 10), true)
                        }
                    }
                });

                var measureGroup = new GeometryGroup();
                measureGroup.Children.Add(new EllipseGeometry(new Point(secondArrowLoc, 10), 3, 3));
                measureGroup.Children.Add(pathGeometry);

                geometry = measureGroup;
                break;
            }
            // Heads at both ends and no dot, so the bare PathGeometry is used without a
            // GeometryGroup.
            case EArrowDirection.Double:
            {
                // The shaft here ends at the far head, so it meets that head at any width.
                var pathGeometry = new PathGeometry(
                [
                    new PathFigure
                    {
                        StartPoint = new Point(11, 2),
                        IsClosed = true,
                        Segments =
                        {
                            new LineSegment(new Point(11, 18), true),
                            new LineSegment(new Point(1, 10), true)
                        }
                    },
                    new PathFigure
                    {
                        StartPoint = new Point(11, 10),
                        Segments =
                        {
                            new LineSegment(new Point(secondArrowLoc, 10), true)
                        }
                    },
                    new PathFigure
                    {
                        StartPoint = new Point(secondArrowLoc, 2),
                        IsClosed = true,
                        Segments =
                        {
                            new LineSegment(new Point(width - 1, 10), true),
                            new LineSegment(new Point(secondArrowLoc, 18), true)
                        }
                    }
                ]);
                geometry = pathGeometry;
                break;
            }
        }

        // Set the correct style based on 'IsStrong' property
        arrowPath.Data = geometry;
        // Both styles are looked up in the control's own Resources, and a missing key yields a
        // null Style.
        arrowPath.Style = IsStrong
            ? Resources["arrowStrongStyle"] as Style
            : Resources["arrowNormalStyle"] as Style;
    }

    /// <summary>
    /// The animation starts from the current opacity, so a quick leave and re-enter continues
    /// smoothly; the timer restarts on every entry.
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        shineEllipse.BeginAnimation(OpacityProperty,
            new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(200))));

        _hoverTimer.Start();
    }

    /// <summary>
    /// Dims back to 0.3 rather than 0 and stops the timer, so leaving before it ticks raises no
    /// MouseHover.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        shineEllipse.BeginAnimation(OpacityProperty,
            new DoubleAnimation(0.3, new Duration(TimeSpan.FromMilliseconds(200))));
        _hoverTimer.Stop();
    }

    /// <summary>
    /// Stopping first makes MouseHover fire once per entry instead of once per period.
    /// </summary>
    void hoverTimer_Tick(object sender, EventArgs e)
    {
        _hoverTimer.Stop();
        OnMouseHover();
    }

    /// <summary>
    /// IsEnlarged changes at once, but the selection widgets appear only when the height animation
    /// completes and IsEnlarged is still true, so a shrink call made during the grow keeps them
    /// hidden. The disconnect widget then rotates endlessly until a shrink removes that animation.
    /// </summary>
    public void ZoomTo(double dHeight, bool bEnlarge, Duration animationDuration)
    {
        AnimationTimeline animation = new DoubleAnimation(dHeight, animationDuration);

        IsEnlarged = bEnlarge;
        if (bEnlarge)
        {
            animation.Completed += (sender, e) =>
            {
                if (IsEnlarged)
                {
                    selectionBackgroundEllipse.Opacity = 0.2;
                    selectionGrid.Opacity = 1;
                    selectionGrid.IsEnabled = true;
                    // ------------ Start the rotation animation only when disconnectWidget actually shows: ------------
                    // Create and start rotate animation:
                    disconnectWidgetRotate.BeginAnimation(RotateTransform.AngleProperty,
                        new DoubleAnimation(360, new Duration(TimeSpan.FromMilliseconds(1800)))
                            { RepeatBehavior = RepeatBehavior.Forever });
                }

                return;
            };

            // The arrow dims at the start of the grow, before the widgets appear.
            arrowPath.Opacity = 0.2;
        }
        else
        {
            // Shrinking hides and disables the selection grid right away. It then removes the
            // endless rotation by passing null and runs a 100 ms animation of the angle to 0.
            selectionBackgroundEllipse.Opacity = 0;
            selectionGrid.Opacity = 0;
            selectionGrid.IsEnabled = false;
            // Clear and stop rotate animation animation:
            disconnectWidgetRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            arrowPath.Opacity = 1;
            disconnectWidgetRotate.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(100))));
        }

        // The height animation holds dHeight when done, which is WPF's default fill behaviour, so
        // Height keeps the animated value until another animation replaces it.
        BeginAnimation(HeightProperty, animation);
    }

    #region Event handlers

    /// <summary>
    /// Only ScaleX is animated, so the widget widens to 1.6 times its size in 150 ms.
    /// </summary>
    void insertWidget_MouseEnter(object sender, MouseEventArgs e)
    {
        var source = (Shape)sender;
        // Trigger widget grow animation
        insertWidgetScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            new DoubleAnimation(1.6, ActionWidgetAnimationDuration));
    }

    void insertWidget_MouseLeave(object sender, MouseEventArgs e)
    {
        var source = (Shape)sender;
        // Revert trigger widget to base size
        insertWidgetScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            new DoubleAnimation(1, ActionWidgetAnimationDuration));
    }

    /// <summary>
    /// Clicks count only while enlarged; marking the event handled stops it bubbling to parent
    /// elements.
    /// </summary>
    void insertWidget_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (IsEnlarged)
        {
            OnInsertWidgetActivated();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Raised when the insert widget is clicked while enlarged.
    /// </summary>
    public event EventHandler InsertWidgetActivated;

    protected virtual void OnInsertWidgetActivated()
    {
        InsertWidgetActivated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised by the hover timer's tick after the pointer has entered and not left.
    /// </summary>
    public event EventHandler MouseHover;

    protected virtual void OnMouseHover()
    {
        MouseHover?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same 1.6 horizontal grow as the insert widget, with the same 150 ms duration.
    /// </summary>
    void disconnectWidget_MouseEnter(object sender, MouseEventArgs e)
    {
        disconnectWidgetScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            new DoubleAnimation(1.6, ActionWidgetAnimationDuration));
    }

    void disconnectWidget_MouseLeave(object sender, MouseEventArgs e)
    {
        disconnectWidgetScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            new DoubleAnimation(1, ActionWidgetAnimationDuration));
    }

    /// <summary>
    /// Same enlarged-only rule and handled marking as the insert widget click.
    /// </summary>
    void disconnectWidget_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (IsEnlarged)
        {
            OnDisconnectWidgetActivated();
            e.Handled = true;
        }
    }

    public event EventHandler DisconnectWidgetActivated;

    protected virtual void OnDisconnectWidgetActivated()
    {
        DisconnectWidgetActivated?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
