/*
 * Draws an analog clock face into a DrawingVisual supplied by the control template, and keeps a
 * formatted TimeLabel string in step with CurrentTime. Each dependency property's change callback
 * leads either to Render, which only redraws, or to UpdateRenderAndTimeLabel, which also rebuilds
 * the label. OnRenderSizeChanged computes a centred square RenderRect. Render(DateTime) derives
 * sizes from that square into a fresh RenderParameters object, and RenderOverride then draws the
 * shape, dots, hour labels and hands in that order; derived classes can change that order and add
 * progress rings through RenderRing. Nothing is drawn until the control is loaded and the template
 * has supplied the visual host.
 */
#pragma warning disable
// ReSharper disable ALL

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using vsmPanel.Base;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Controls.Clocks;

/// <summary>
/// The template must contain a DrawingVisualHost named PART_VisualHost; if it is missing or has
/// another type, OnApplyTemplate leaves _visualHost null and every Render call is skipped.
/// </summary>
[TemplatePart(Name = "PART_VisualHost", Type = typeof(DrawingVisualHost))]
public class Clock : Control {
  /// <summary>
  /// The default value comes from Time.Instance.Now, read once when the metadata is created, not
  /// per instance. Each change rebuilds TimeLabel and redraws the face.
  /// </summary>
  public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register("CurrentTime", typeof(DateTime), typeof(Clock), new FrameworkPropertyMetadata(Time.Instance.Now, (obj, e) => {
    var clock = (Clock)obj;
    clock.UpdateRenderAndTimeLabel();
  }, (obj, value) => (DateTime)value));

  /// <summary>
  /// Written by UpdateRenderAndTimeLabel and has no callback of its own, so setting it directly is
  /// overwritten on the next time or format change.
  /// </summary>
  public static readonly DependencyProperty TimeLabelProperty = DependencyProperty.Register("TimeLabel", typeof(string), typeof(Clock), new FrameworkPropertyMetadata(default(string)));

  /// <summary>
  /// A change only triggers a redraw; none of the drawing steps in this class read the value.
  /// </summary>
  public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(Clock), new FrameworkPropertyMetadata(false, IsActivePropertyChanged ));

  /// <summary>
  /// A change triggers a redraw, but no drawing step in this class reads this brush.
  /// </summary>
  public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register("LabelForeground", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(null, LabelForegroundPropertyChanged ));

  /// <summary>
  /// Has no change callback, so toggling it neither redraws nor rebuilds the label.
  /// </summary>
  public static readonly DependencyProperty IsLabelVisibleProperty = DependencyProperty.Register("IsLabelVisible", typeof(bool), typeof(Clock), new FrameworkPropertyMetadata(false));

  /// <summary>
  /// A TimeFormat that passes IsVisible takes precedence over the user setting in BuildTimeLabel,
  /// so a change rebuilds the label.
  /// </summary>
  public static readonly DependencyProperty TimeFormatProperty = DependencyProperty.Register("TimeFormat", typeof(string), typeof(Clock), new FrameworkPropertyMetadata(default(string), (obj, e) => {
    var clock = (Clock)obj;
    clock.UpdateRenderAndTimeLabel();
  }, (obj, value) => (string)value));

  /// <summary>
  /// A change rebuilds the label and redraws, but BuildTimeLabel in this class does not read
  /// DateFormat.
  /// </summary>
  public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register("DateFormat", typeof(string), typeof(Clock), new FrameworkPropertyMetadata(default(string), (obj, e) => {
    var clock = (Clock)obj;
    clock.UpdateRenderAndTimeLabel();
  }, (obj, value) => (string)value));

  /// <summary>
  /// The hand, digit, tick and ring brushes only redraw on change; they never affect TimeLabel.
  /// </summary>
  public static readonly DependencyProperty HourHandBrushProperty = DependencyProperty.Register("HourHandBrush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }, (obj, value) => (Brush)value));

  public static readonly DependencyProperty MinuteHandBrushProperty = DependencyProperty.Register("MinuteHandBrush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }, (obj, value) => (Brush)value));

  public static readonly DependencyProperty SecondHandBrushProperty = DependencyProperty.Register("SecondHandBrush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }, (obj, value) => (Brush)value));

  public static readonly DependencyProperty DigitBrushProperty = DependencyProperty.Register("DigitBrush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }, (obj, value) => (Brush)value));

  public static readonly DependencyProperty TicksBrushProperty = DependencyProperty.Register("TicksBrush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }));

  public static readonly DependencyProperty Ring1BrushProperty = DependencyProperty.Register("Ring1Brush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }, (obj, value) => (Brush)value));

  public static readonly DependencyProperty Ring2BrushProperty = DependencyProperty.Register("Ring2Brush", typeof(Brush), typeof(Clock), new FrameworkPropertyMetadata(default(Brush), (obj, e) => {
    var clock = (Clock)obj;
    clock.Render();
  }, (obj, value) => (Brush)value));

  /// <summary>
  /// Defaults to 0; each change calls the virtual OnTimer1Changed hook, which is empty here.
  /// </summary>
  public static readonly DependencyProperty Timer1RsnProperty = DependencyProperty.Register("Timer1Rsn", typeof(UInt64), typeof(Clock), new FrameworkPropertyMetadata(0ul, (obj, e) => {
    var clock = (Clock)obj;
    clock.OnTimer1Changed();
  }, (obj, value) => (UInt64)value));

  public static readonly DependencyProperty Timer2RsnProperty = DependencyProperty.Register("Timer2Rsn", typeof(UInt64), typeof(Clock), new FrameworkPropertyMetadata(0ul, (obj, e) => {
    var clock = (Clock)obj;
    clock.OnTimer2Changed();
  }, (obj, value) => (UInt64)value));

  /// <summary>
  /// Redraws and rebuilds the label before calling the timer hook. IsTimer2Visible does the
  /// reverse, so there the hook runs before the redraw.
  /// </summary>
  public static readonly DependencyProperty IsTimer1VisibleProperty = DependencyProperty.Register("IsTimer1Visible", typeof(bool), typeof(Clock), new FrameworkPropertyMetadata(true, (obj, e) => {
    var clock = (Clock)obj;
    clock.UpdateRenderAndTimeLabel();
    clock.OnTimer1Changed();
  }, (obj, value) => (bool)value));

  public static readonly DependencyProperty IsTimer2VisibleProperty = DependencyProperty.Register("IsTimer2Visible", typeof(bool), typeof(Clock), new FrameworkPropertyMetadata(true, (obj, e) => {
    var clock = (Clock)obj;
    clock.OnTimer2Changed();
    clock.UpdateRenderAndTimeLabel();
  }, (obj, value) => (bool)value));

  /// <summary>
  /// Read-only and +Infinity until the first size change. It is then set to half the clock diameter
  /// times the square root of two.
  /// </summary>
  private static readonly DependencyPropertyKey InnerSquareLengthPropertyKey = DependencyProperty.RegisterReadOnly("InnerSquareLength", typeof(double), typeof(Clock), new FrameworkPropertyMetadata(double.PositiveInfinity));
    
  public static readonly DependencyProperty InnerSquareLengthProperty = InnerSquareLengthPropertyKey.DependencyProperty;

  /// <summary>
  /// Read-only and Rect.Empty until OnRenderSizeChanged replaces it with the centred square the
  /// face is drawn into.
  /// </summary>
  private static readonly DependencyPropertyKey RenderRectPropertyKey = DependencyProperty.RegisterReadOnly("RenderRect", typeof(Rect), typeof(Clock), new FrameworkPropertyMetadata(Rect.Empty));

  public static readonly DependencyProperty RenderRectProperty = RenderRectPropertyKey.DependencyProperty;

  private const double DegreesToRadians = Math.PI / 180d;

  /// <summary>
  /// Set in OnApplyTemplate; its VisualChild is the DrawingVisual that Render reopens and redraws
  /// on each call.
  /// </summary>
  private DrawingVisualHost _visualHost;

  /// <summary>
  /// Points the default style key at this type so the theme style, and with it the template holding
  /// PART_VisualHost, applies.
  /// </summary>
  static Clock() {
    DefaultStyleKeyProperty.OverrideMetadata(typeof(Clock), new FrameworkPropertyMetadata(typeof(Clock)));
  }

  /// <summary>
  /// The first label build and drawing wait for Loaded because Render and UpdateRenderAndTimeLabel
  /// do nothing visible before IsLoaded is true.
  /// </summary>
  public Clock() {
    this.Loaded += this.OnLoaded;
  }

  public DateTime CurrentTime {
    get { return (DateTime)GetValue(CurrentTimeProperty); }
    set { SetValue(CurrentTimeProperty, value); }
  }

  public string TimeLabel {
    get { return (string)GetValue(TimeLabelProperty); }
    set { SetValue(TimeLabelProperty, value); }
  }

  public bool IsActive {
    get { return (bool)GetValue(IsActiveProperty); }
    set { SetValue(IsActiveProperty, value); }
  }

  private static void IsActivePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    var clock = (Clock)obj;
    clock.Render();
  }
   
  public Brush LabelForeground
  {
    get { return (Brush)GetValue(LabelForegroundProperty); }
    set { SetValue(LabelForegroundProperty, value); }
  }

  private static void LabelForegroundPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    var clock = (Clock)obj;
    clock.Render();
  }

  public bool IsLabelVisible {
    get { return (bool)GetValue(IsLabelVisibleProperty); }
    set { SetValue(IsLabelVisibleProperty, value); }
  }

  public string TimeFormat {
    get { return (string)GetValue(TimeFormatProperty); }
    set { SetValue(TimeFormatProperty, value); }
  }

  public string DateFormat {
    get { return (string)GetValue(DateFormatProperty); }
    set { SetValue(DateFormatProperty, value); }
  }

  public Brush HourHandBrush {
    get { return (Brush)GetValue(HourHandBrushProperty); }
    set { SetValue(HourHandBrushProperty, value); }
  }

  public Brush MinuteHandBrush {
    get { return (Brush)GetValue(MinuteHandBrushProperty); }
    set { SetValue(MinuteHandBrushProperty, value); }
  }

  public Brush SecondHandBrush {
    get { return (Brush)GetValue(SecondHandBrushProperty); }
    set { SetValue(SecondHandBrushProperty, value); }
  }

  public Brush DigitBrush {
    get { return (Brush)GetValue(DigitBrushProperty); }
    set { SetValue(DigitBrushProperty, value); }
  }

  public Brush TicksBrush {
    get { return (Brush)GetValue(TicksBrushProperty); }
    set { SetValue(TicksBrushProperty, value); }
  }

  public Brush Ring1Brush {
    get { return (Brush)GetValue(Ring1BrushProperty); }
    set { SetValue(Ring1BrushProperty, value); }
  }

  public Brush Ring2Brush {
    get { return (Brush)GetValue(Ring2BrushProperty); }
    set { SetValue(Ring2BrushProperty, value); }
  }

  public UInt64 Timer1Rsn
  {
    get { return (UInt64)GetValue(Timer1RsnProperty); }
    set { SetValue(Timer1RsnProperty, value); }
  }

  public UInt64 Timer2Rsn
  {
    get { return (UInt64)GetValue(Timer2RsnProperty); }
    set { SetValue(Timer2RsnProperty, value); }
  }

  public bool IsTimer1Visible {
    get { return (bool)GetValue(IsTimer1VisibleProperty); }
    set { SetValue(IsTimer1VisibleProperty, value); }
  }

  public bool IsTimer2Visible {
    get { return (bool)GetValue(IsTimer2VisibleProperty); }
    set { SetValue(IsTimer2VisibleProperty, value); }
  }

  public double InnerSquareLength {
    get { return (double)GetValue(InnerSquareLengthProperty); }
    private set { SetValue(InnerSquareLengthPropertyKey, value); }
  }

  public Rect RenderRect {
    get { return (Rect)GetValue(RenderRectProperty); }
    private set { SetValue(RenderRectPropertyKey, value); }
  }

  /// <summary>
  /// A per-draw bag built fresh by Render. The steps mutate innerRadius, ringsRendered and
  /// maxHourLabelExtent, so later steps depend on what earlier steps left there.
  /// </summary>
  protected class RenderParameters {
    private Clock _clock;
    internal DrawingContext drawingContext;
    internal Rect rect;
    internal Point center;
    internal double diameter;
    internal double radius;
    internal double ringThickness;
    internal double dotThickness;
    internal Brush dotBrush;
    internal Brush thickDotBrush;
    internal double fontSize;
    internal Typeface typeface;
    internal Pen slimForegroundPen;
    internal Pen thickDotPen;
    internal double innerRadius;
    internal double maxHourLabelExtent;
    /// <summary>
    /// Counts RenderRing calls; RenderDots shifts its marks inward only while this is still 0.
    /// </summary>
    internal int ringsRendered;

    internal RenderParameters(Clock clock) {
      this._clock = clock;
    }

    /// <summary>
    /// The angle is measured clockwise from 12 o'clock. Y is subtracted because screen Y grows
    /// downward. With centre (50,50) and radius 10, angle 0 gives (50,40) and angle π/2 gives
    /// (60,50).
    /// </summary>
    internal Point PointAt(double radians, double radius) {
      return new Point(this.center.X + Math.Sin(radians) * radius, this.center.Y - Math.Cos(radians) * radius);
    }

    internal FormattedText GetFormattedText(string str, Brush brush) {
      return this.GetFormattedText(str, this.typeface, this.fontSize, brush);
    }

    internal FormattedText GetFormattedText(string str, Typeface typeface, double fontSize, Brush brush) {
      // Text is shaped in the current culture at the DPI of the application's main window, so each
      // call needs App.Current.MainWindow to be set.
      return new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, VisualTreeHelper.GetDpi(App.Current.MainWindow).PixelsPerDip);
    }

    internal Typeface GetTypeface(FontWeight? fontWeight) {
      // Uses the font settings the clock inherits through TextElement; a null weight keeps the
      // clock's own weight, and Render passes Bold only for the largest size tier.
      return new Typeface(TextElement.GetFontFamily(_clock), TextElement.GetFontStyle(_clock), fontWeight.HasValue ? fontWeight.Value : TextElement.GetFontWeight(_clock), TextElement.GetFontStretch(_clock));
    }

  }

  /// <summary>
  /// Fills the full-radius disc with Background and outlines it with the 1-pixel Foreground pen.
  /// </summary>
  protected void RenderShape(RenderParameters rp) {
    var drawingContext = rp.drawingContext;
    drawingContext.DrawEllipse(Background, rp.slimForegroundPen, rp.center, rp.radius, rp.radius);
  }

  /// <summary>
  /// Draws one progress ring half a ring thickness inside innerRadius, then moves innerRadius
  /// inward by one ring thickness so the next element sits inside it.
  /// </summary>
  protected void RenderRing(RenderParameters rp, Brush ringBrush, TimeSpan timeSpan) {
    var drawingContext = rp.drawingContext;
    int numSegmentsPerMinute = 6;

    // Despite its name, this holds the Seconds component of the span: 0 to 59, or negative for a
    // negative span. Each unit is 6 degrees of arc.
    var currentMinute = timeSpan.Seconds;
    double ringRadius = rp.innerRadius - rp.ringThickness / 2d;
    // The pen is 4 units thinner than the ring slot, leaving a 2-unit gap on each side.
    var pen = new Pen(ringBrush, rp.ringThickness - 4d);
    var totalMinutes = Math.Abs(timeSpan.TotalMinutes);
    // For spans over one minute, a full circle at 40% opacity is drawn underneath as a track. The
    // brush is cloned so the opacity change does not alter the caller's brush.
    if (totalMinutes > 1 && ringBrush != null) {
      var overlayBrush = ringBrush.Clone();
      overlayBrush.Opacity = 0.4d;
      var overlayPen = new Pen(overlayBrush, pen.Thickness);
      drawingContext.DrawEllipse(null, overlayPen, rp.center,
        ringRadius, ringRadius);
    }

    // An arc is drawn for spans under one minute or with leftover seconds; whole minutes of at
    // least one draw a full circle. For 90 s, Seconds is 30, giving 180 degrees over the faint
    // track. For 120 s, Seconds is 0, giving a full circle. For -15 s, the result is -90 degrees
    // drawn counterclockwise.
    if (totalMinutes < 1 || timeSpan.Seconds != 0) {
      int degrees = currentMinute * numSegmentsPerMinute;
      double radians = degrees * DegreesToRadians;

      var initialPoint = rp.PointAt(0d, ringRadius);
      var finalPoint = rp.PointAt(radians, ringRadius);

      var streamGeometry = new StreamGeometry();
      using (var ctx = streamGeometry.Open()) {
        ctx.BeginFigure(initialPoint, false, false);
        // The large-arc flag is set beyond ±180 degrees so arcs over half a turn take the long way
        // round from 12 o'clock.
        ctx.ArcTo(
            finalPoint, new Size(ringRadius, ringRadius), 0d,
            degrees > 180 || degrees < -180,
            currentMinute < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true, true);
      }
      drawingContext.DrawGeometry(null, pen, streamGeometry);
    }
    else {
      drawingContext.DrawEllipse(null, pen, rp.center, ringRadius, ringRadius);
    }

    // Shrinking innerRadius here makes later rings, dots, labels and hands all sit inside this
    // ring.
    rp.innerRadius -= rp.ringThickness;
    rp.ringsRendered++;
  }

  /// <summary>
  /// Draws 60 tick marks on the innerRadius circle: short lines with the thick-dot pen at the hour
  /// positions and small filled dots elsewhere.
  /// </summary>
  protected void RenderDots(RenderParameters rp) {
      
    var drawingContext = rp.drawingContext;
    var numSegmentsPerMinute = 6;

    // First Dot (at the top of the clock) should start half way into the ring;
    double dotInset = rp.ringsRendered == 0 ? (rp.dotThickness + 1d) : 0d;

    // The loop variable is in degrees, stepping by 6, so it yields 60 positions from 0 to 354.
    // Only multiples of 30 are also divisible by 5, which gives the 12 hour marks.
    for (int minute = 0; minute < 360; minute += numSegmentsPerMinute) {
      double radians = minute * DegreesToRadians;
      if (minute % 5 == 0) {
        // In a small clock with no rings, the values are radius 50, ring 7, dot 1 and inset 2. An
        // hour line then runs from 50-3.5-2 = 44.5 to 50+1-2 = 49 from the centre.
        var start = rp.PointAt(
            radians, (rp.innerRadius - rp.ringThickness / 2d) - dotInset);
        var end = rp.PointAt(
            radians, rp.innerRadius + rp.dotThickness - dotInset);
        drawingContext.DrawLine(rp.thickDotPen, start, end);
      }
      else {
        var center = rp.PointAt(radians, rp.innerRadius - dotInset);
        drawingContext.DrawEllipse(rp.dotBrush, null, center,
            rp.dotThickness, rp.dotThickness);
      }
    }
  }

  /// <summary>
  /// Places labels 12 and 1 to 11 every 30 degrees. Each is centred at innerRadius minus margin
  /// minus half its diagonal, so the whole text box stays inside the margin.
  /// </summary>
  protected void RenderHourLabels(RenderParameters rp, double margin) {
    var drawingContext = rp.drawingContext;
    int label = 0;
    var maxExtent = 0d;
    var increments = 30;
    for (int i = 0; i < 360; i += increments) {
      double radians = i * DegreesToRadians;
      double radiusLabel = rp.innerRadius - margin;
      // Label 0 is the top position and is shown as 12.
      string text = (label == 0) ? 12.ToString() : label.ToString();
      var ft = rp.GetFormattedText(text, DigitBrush);
      var extent = new Vector(ft.Width, ft.Height).Length;
      var pt = rp.PointAt(radians, radiusLabel - extent / 2d);
      drawingContext.DrawText(ft, new Point(pt.X - ft.Width / 2d, pt.Y - ft.Height / 2d));
      maxExtent = Math.Max(maxExtent, extent);
      label++;
    }

    // RenderHands subtracts this from innerRadius to size the hands. If labels are not drawn
    // first, it stays 0 and the hands reach innerRadius.
    rp.maxHourLabelExtent = maxExtent;
  }

  /// <summary>
  /// Draws the hour, minute and second hands, then a hub over their meeting point. Each pen is half
  /// as thick as the one before it.
  /// </summary>
  protected void RenderHands(RenderParameters rp, TimeSpan timeOfDay) {
    var drawingContext = rp.drawingContext;

    // hours
    var hBrush = new Pen(this.HourHandBrush, (rp.dotThickness + 1d) * 2d);
    var increments = 30;
    // Gives fractional hours so the hour hand moves between marks. At 15:30:00 the value is
    // (54000+1800)/3600 = 15.5, times 30 = 465 degrees, which Sin and Cos treat as 105 degrees.
    var hour = ((timeOfDay.Hours * 60 * 60) + (timeOfDay.Minutes * 60) + timeOfDay.Seconds) / (60d * 60);
    var hourRadians = increments * hour * DegreesToRadians;
    // The hour hand tip reaches two thirds of the space inside the labels; its tail extends one
    // third of that length past the centre.
    var hourLength = (rp.innerRadius - rp.maxHourLabelExtent) / 1.5d;
    var end =  rp.PointAt(hourRadians, hourLength);
    var start = rp.PointAt(hourRadians - Math.PI, hourLength / 3);
    drawingContext.DrawLine(hBrush, end, start);

    // minutes
    var numSegmentsPerMinute = 6;
    var mBrush = new Pen(MinuteHandBrush, hBrush.Thickness / 2d);
    // Only whole minutes are used, so the minute hand jumps once per minute instead of sweeping.
    var minute = timeOfDay.Minutes;
    var minuteRadians = numSegmentsPerMinute * minute * DegreesToRadians;
    var minuteLength = rp.innerRadius - rp.maxHourLabelExtent;
    end = rp.PointAt(minuteRadians, minuteLength);
    start = rp.PointAt(minuteRadians - Math.PI, minuteLength / 3d);
    drawingContext.DrawLine(mBrush, end, start);
    // seconds
    var sBrush = new Pen(SecondHandBrush, mBrush.Thickness / 2d);
    // Only whole seconds are used; the hand jumps once per second.
    var second = timeOfDay.Seconds;
    var secondRadians = numSegmentsPerMinute * second * DegreesToRadians;
    var secondLength = rp.innerRadius - rp.maxHourLabelExtent;
    end = rp.PointAt(secondRadians, secondLength);
    // A thin line runs from the centre to the tip, then a thicker tail, at the minute pen's width,
    // extends half the hand length in the opposite direction.
    drawingContext.DrawLine(sBrush, rp.center, end);
    sBrush = new Pen(SecondHandBrush, mBrush.Thickness);
    start = rp.PointAt(secondRadians - Math.PI, secondLength / 2d);
    drawingContext.DrawLine(sBrush, rp.center, start);

    // The hub is filled with Foreground and outlined in black. Its radius is half the hour pen
    // width minus 1; in a small clock that is 4/2-1 = 1.
    var outlinePen = new Pen(Brushes.Black, 1d);
    drawingContext.DrawEllipse(Foreground, outlinePen, rp.center,
      (hBrush.Thickness / 2d) - 1, (hBrush.Thickness / 2d) - 1);
  }

  /// <summary>
  /// The order matters. Labels must come before hands so maxHourLabelExtent is set. Any RenderRing
  /// call an override adds before RenderDots shrinks innerRadius and removes the dot inset.
  /// </summary>
  protected virtual void RenderOverride(RenderParameters rp, DateTime adjustedTime) {
    TimeSpan timeOfDay = adjustedTime.TimeOfDay;
    this.RenderShape(rp);
    this.RenderDots(rp);
    this.RenderHourLabels(rp, rp.ringThickness / 2d);
    this.RenderHands(rp, timeOfDay);
  }

  /// <summary>
  /// Builds the parameters from RenderRect and the brushes, picks a size tier from the radius, and
  /// redraws the visual through RenderOverride.
  /// </summary>
  private void Render(DateTime adjustedTime) {
    var drawingVisual = this._visualHost.VisualChild;
    var renderRect = this.RenderRect;
    // These starting values suit small clocks; radius 100 and 160 switch to larger tiers below.
    var rp = new RenderParameters(this) {
      slimForegroundPen = new Pen(Foreground, 1d),
      rect = renderRect,
      ringThickness = 7d,
      dotThickness = 1d,
      dotBrush = this.TicksBrush,
      fontSize = WpfUtility.GetFontSize("8pt"),
    };

    rp.typeface = rp.GetTypeface(null);
    // RenderRect is square, so its width is used as the diameter.
    rp.center = new Point(rp.rect.Left + rp.rect.Width / 2d, rp.rect.Top + rp.rect.Height / 2d);
    rp.diameter = rp.rect.Width;
    rp.radius = rp.diameter / 2d;

    // make thick dots pen
    rp.thickDotPen = new Pen(this.TicksBrush, rp.dotThickness + 1d);

    // make thick dots brush
    var scb = rp.dotBrush as SolidColorBrush;
    // A tick color with any alpha gets a radial gradient from that color to black. A transparent
    // or non-solid tick brush is reused as is.
    if (scb is { Color.A: >0 }) {
      var stops = new GradientStopCollection();
      stops.Add(new GradientStop(scb.Color, 0.4d));
      stops.Add(new GradientStop(Colors.Black, 1d));
      rp.thickDotBrush = new RadialGradientBrush(stops) { };
    }
    else {
      rp.thickDotBrush = rp.dotBrush;
    }

    // Customize for larger clocks
    if (rp.radius > 100d) {
      rp.ringThickness = 11d;
      rp.dotThickness = 2d;
      rp.dotBrush = rp.thickDotBrush;
      rp.fontSize = WpfUtility.GetFontSize("12pt");
    }

    if (rp.radius > 160d) {
      rp.ringThickness = 16d;
      rp.dotThickness = 3d;
      rp.fontSize = WpfUtility.GetFontSize("16pt");
      rp.typeface = rp.GetTypeface(FontWeights.Bold);
    }

    // Drawing starts at the full radius; RenderRing moves this inward.
    rp.innerRadius = rp.radius;

    // RenderOpen replaces the visual's previous content, and disposing the context commits the new
    // drawing.
    using (DrawingContext drawingContext = drawingVisual.RenderOpen()) {
      rp.drawingContext = drawingContext;
      this.RenderOverride(rp, adjustedTime);
    }
  }

  protected void Render() {
    // Skips drawing until the control is loaded and the template part exists; drawing resumes
    // through OnLoaded or later changes.
    if (this.IsLoaded && this._visualHost != null) {
      this.Render(this.CurrentTime);
    }
  }

  protected void UpdateRenderAndTimeLabel() {
    // The label is rebuilt even before loading, so bindings to TimeLabel receive a value early.
    var adjustedTime = this.CurrentTime;
    this.TimeLabel = this.BuildTimeLabel(adjustedTime);
    if (this.IsLoaded && this._visualHost != null) {
      this.Render(adjustedTime);
    }
  }

  /// <summary>
  /// Uses the control's TimeFormat when it passes IsVisible, otherwise the user setting. If the
  /// chosen format throws, it retries with the user setting; an exception from that retry is not
  /// caught.
  /// </summary>
  protected virtual string BuildTimeLabel(DateTime adjustedTime) {
    var timeFormat = UserSettings.Instance.TimeFormat;
    var format = TimeFormat.IsVisible() ? this.TimeFormat : timeFormat;
    try {
      return adjustedTime.ToString(format);
    }
    catch {
    }

    return adjustedTime.ToString(timeFormat);
  }

  /// <summary>
  /// Empty virtual hooks called when a timer's value or visibility changes.
  /// </summary>
  protected virtual void OnTimer1Changed() {
  }

  protected virtual void OnTimer2Changed() {
  }

  public override void OnApplyTemplate() {
    base.OnApplyTemplate();
    // The as cast yields null if the part is missing or has another type; each template
    // application gets a new DrawingVisual.
    this._visualHost = this.GetTemplateChild("PART_VisualHost") as DrawingVisualHost;
    if (this._visualHost != null) {
      this._visualHost.VisualChild = new DrawingVisual();
    }
  }

  /// <summary>
  /// For a 300x200 size, the diameter is 200 and RenderRect becomes (50,0,200,200). Side is 100 and
  /// InnerSquareLength is about 141.42.
  /// </summary>
  protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
    base.OnRenderSizeChanged(sizeInfo);
    var size = this.RenderSize;
    var diameter = Math.Min(size.Width, size.Height);
    var side = diameter / 2d;
    this.InnerSquareLength = new Vector(side, side).Length;
    this.RenderRect = new Rect((size.Width - diameter) / 2, (size.Height - diameter) / 2, diameter, diameter);
    this.Render();
  }

  protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
    base.OnPropertyChanged(e);
    // Background fills the face and Foreground draws the outline and hub, so changing either needs
    // a redraw.
    if (e.Property == Control.BackgroundProperty || e.Property == Control.ForegroundProperty) {
      this.Render();
    }
  }

  /// <summary>
  /// Builds the first label and drawing now that IsLoaded is true.
  /// </summary>
  private void OnLoaded(object sender, RoutedEventArgs e) {
    this.UpdateRenderAndTimeLabel();
  }
}
