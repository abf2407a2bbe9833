using vsmPanel.Data;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Panels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Color = System.Windows.Media.Color;
using WpfColor = System.Windows.Media.Color;

namespace vsmPanel.Presentation.Controls;
/// <summary>
/// Narrow vertical label left of a channel row; draws selected, collapsed or normal and toggles
/// collapse on double click.
/// </summary>
public sealed class SchedulingBarChannelLabelVisual : Control
{
    // Dependency is just for styles...
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
        nameof(IsSelected),
        typeof(bool),
        typeof(SchedulingBarChannelLabelVisual),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, (obj, e) =>
        {
            var chLabel = (SchedulingBarChannelLabelVisual)obj;
            // The private field mirrors the property so OnRender reads the latest value;
            // AffectsRender triggers the redraw.
            chLabel._isSelected = (bool)e.NewValue;
        })
    );

    public static readonly DependencyProperty IsLastLabelProperty = DependencyProperty.Register(
        nameof(IsLastLabel),
        typeof(bool),
        typeof(SchedulingBarChannelLabelVisual),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
    );

    public static readonly DependencyProperty IndexProperty = DependencyProperty.Register(
        nameof(Index),
        typeof(int),
        typeof(SchedulingBarChannelLabelVisual),
        new PropertyMetadata(-1)
    );

    public static readonly RoutedEvent ChannelLabelCollapsedEvent = EventManager.RegisterRoutedEvent(
        "OnChannelLabelCollapsed",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(SchedulingBarChannelLabelVisual)
    );

    private const double LabelWidth = 20d;

    private System.Windows.Media.Brush? _foreground;
    private System.Windows.Media.Brush? _background;

    private bool _isSelected;
    private bool _isCollapsed;

    static SchedulingBarChannelLabelVisual()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SchedulingBarChannelLabelVisual), new FrameworkPropertyMetadata(typeof(SchedulingBarChannelLabelVisual)));
    }

    private readonly Pen _borderPen = new(Brushes.Black, 1.0);
    private readonly System.Windows.Media.Brush _alternateRowBrush = Brushes.LightGray;

    public SchedulingBarChannelLabelVisual()
    {
        MouseDoubleClick += ChannelLabelVisual_MouseDoubleClick;

        _isCollapsed = false;
        _isSelected = false;
    }

    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

    public bool IsLastLabel { get => (bool)GetValue(IsLastLabelProperty); set => SetValue(IsLastLabelProperty, value); }

    public int Index { get => (int)GetValue(IndexProperty); set => SetValue(IndexProperty, value); }

    public event RoutedEventHandler OnChannelLabelCollapsed
    {
        add { AddHandler(ChannelLabelCollapsedEvent, value); }
        remove { RemoveHandler(ChannelLabelCollapsedEvent, value); }
    }

    private void ChannelLabelCollapsed()
    {
        // Rsn is passed as the source so handlers can tell which channel was toggled; this needs a
        // ChannelDescription as DataContext.
        RaiseEvent(new RoutedEventArgs(ChannelLabelCollapsedEvent, Label!.Rsn));
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (Label is not ChannelDescription label)
        {
            return;
        }

        if (SnapsToDevicePixels)
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }
        
        CreateBrushes(label);
        _isCollapsed = label.IsCollapsed;
        
        // if label is selected and uncollapsed
        if (_isSelected && !_isCollapsed)
        {
            RenderLabelSelected(dc, label);
        } // if label collapsed or just to narrow to render, render the collapsed label.
        else if (_isCollapsed || label.ChannelHeight <= 10)
        {
            RenderLabelCollapsed(dc, label);
        }
        else
        {
            RenderLabel(dc, label);
        }
    }

    /// <summary>Reprezentuje kanál, který se vykresluje na animačním baru.</summary>
    private ChannelDescription? Label => DataContext as ChannelDescription;

    /// <summary>The typeface to use when drawing the label text.</summary>
    private Typeface Typeface
    {
        get
        {
            return new Typeface(
                TextElement.GetFontFamily(this),
                TextElement.GetFontStyle(this),
                FontWeights.SemiBold,
                TextElement.GetFontStretch(this)
            );
        }
    }

    /// <summary>
    /// Odd Index rows are alternate; the default -1 also counts as odd.
    /// </summary>
    private bool IsAlternateRow => (Index & 1) == 1;

    private static GuidelineSet BuildGuidelineSet(Rect rect, double borderThickness)
    {
        // Half the border thickness moves each guideline onto a pixel centre, e.g. a 1-pixel pen
        // gives 0.5.
        double translate = borderThickness / 2.0;

        var xArray = new double[4];
        var yArray = new double[4];

        // Guidelines are relative to the origin, not rect.Location; this holds for rectangles
        // starting at 0, and innerRect's offset of 1 is not added.
        xArray[0] = 0;
        yArray[0] = 0;

        xArray[1] = rect.Width;
        yArray[1] = 0;

        xArray[2] = rect.Width;
        yArray[2] = rect.Height;

        xArray[3] = 0;
        yArray[3] = rect.Height;

        for (int i = 0; i < 4; i++)
        {
            xArray[i] += translate;
            yArray[i] += translate;
        }

        return new GuidelineSet
        {
            GuidelinesX = new DoubleCollection(xArray),
            GuidelinesY = new DoubleCollection(yArray),
        };
    }

    private static System.Windows.Media.Geometry BuildLabelBorderGeometry(Rect rect, bool closeGeometry)
    {
        var geometry = new StreamGeometry();
        using (StreamGeometryContext ctx = geometry.Open())
        {
            // Draws left, top and right sides from bottom-left; the bottom edge appears only when
            // closeGeometry is true, on the last label.
            ctx.BeginFigure(new Point(0, rect.Height), false, closeGeometry);
            ctx.LineTo(rect.Location, true, false);
            ctx.LineTo(new Point(rect.Width, 0), true, false);
            ctx.LineTo(new Point(rect.Width, rect.Height), true, false);
        }
        geometry.Freeze();

        return geometry;
    }

    /// <summary>Vycvakne barvy pro vykreslni.</summary>
    private void CreateBrushes(ChannelDescription label)
    {
        // for better readability let me create local function
        Func<ColorArgb, Color> ColorConvert = (colorArgb) => new WpfColor()
        {
            A = colorArgb.A,
            R = colorArgb.R,
            G = colorArgb.G,
            B = colorArgb.B,
        };

        var schedule = label.Channel;

        // Initialize background with white color
        ColorArgb backgroundColor = schedule.BackgroundColor == ColorArgb.Empty ? ColorArgb.White : schedule.BackgroundColor;
        Color background = ColorConvert(backgroundColor);

        // If the row is alternate row then shift the color.
        if (IsAlternateRow)
        {
            // Alternate rows get a shifted background so neighbours can be told apart.
            background = SchedulingPanel.ShiftColor(background);
        }

        _background = new SolidColorBrush(background);
        ColorArgb foregroundColor = schedule.ForegroundColor == ColorArgb.Empty ? ColorArgb.Black : schedule.ForegroundColor;
        _foreground = new SolidColorBrush(ColorConvert(foregroundColor));
    }

    /// <summary>Vytvori formatovany text.</summary>
    /// <param name="text">Text pro vykreslni.</param>
    /// <returns>FormattedText pro vykreslni.</returns>
    private FormattedText GetFormattedText(string text, System.Windows.Media.Brush foreground, int emSize = 10)
    {
        return new FormattedText(
            text,
            System.Globalization.CultureInfo.InvariantCulture,
            base.FlowDirection,
            Typeface,
            emSize,
            foreground,
            System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip
        )
        {
            // Set maximum amount of lines of the text.
            MaxLineCount = 1,
            Trimming = TextTrimming.CharacterEllipsis
        };
    }

    /// <summary>Vykresluje channel label.</summary>
    /// <param name="dc">Context vykreslovani.</param>
    /// <param name="label">Model reprezentujici label pro vykresleni.</param>
    private void RenderLabel(DrawingContext dc, ChannelDescription label)
    {
        // This rectangle is shifted by half a pixel up left to be on the physical pixels.
        Rect labelRect = new(new Size(LabelWidth, label.ChannelHeight));
        
        // This rectangle has to be on half-pixels to be closed by 1-pixel border.
        Rect innerRect = new(
            labelRect.X + 1.0,
            labelRect.Y + 1.0,
            labelRect.Width - 1.0,
            labelRect.Height - 1.0
        );

        
        dc.PushGuidelineSet(BuildGuidelineSet(labelRect, _borderPen.Thickness));
        // Geometry for drawing label border with open line on the right side.
        Geometry labelGeometry = BuildLabelBorderGeometry(labelRect, closeGeometry: IsLastLabel);
        dc.DrawGeometry(null, _borderPen, labelGeometry);
        dc.Pop();

        dc.PushGuidelineSet(BuildGuidelineSet(innerRect, _borderPen.Thickness));
        dc.DrawRectangle(_background, null, innerRect);
        dc.Pop();

        // Create FormattedText with the name of the channel.
        // width of the rect is height for the text, and height of the rect is width for the text.
        FormattedText formatedText = GetFormattedText(label.Channel.Name, _foreground!, 10);
        // The text is rotated -90°, so the row height limits its length and the label width limits
        // its height.
        formatedText.MaxTextWidth = innerRect.Height;
        formatedText.MaxTextHeight = innerRect.Width;

        // Push tranformation by ninety degrees for rotated text.
        dc.PushTransform(new RotateTransform(-90.0));
        // After the rotation, moving by -height in X brings the text start to the bottom of the
        // label; 2 gives a small inset from the left edge.
        dc.PushTransform(new TranslateTransform(-innerRect.Height, 2.0));

        dc.DrawText(formatedText, new Point(0.0, 0.0));

        // Pop the transformations.
        dc.Pop();
        dc.Pop();
    }

    /// <summary>Vykresluje channel label pro dalsi nastaveni.</summary>
    /// <param name="dc">Context vykreslovani.</param>
    /// <param name="label">Model reprezentujici label pro vykresleni.</param>
    private void RenderLabelSelected(DrawingContext dc, ChannelDescription label)
    {
        // This rectangle is shifted by half a pixel up left to be on the physical pixels.
        Rect labelRect = new(new Size(LabelWidth, label.ChannelHeight));

        // This rectangle has to be on half-pixels to be closed by 1-pixel border.
        Rect innerRect = new(
            labelRect.X + 1.0,
            labelRect.Y + 1.0,
            labelRect.Width - 1.0,
            labelRect.Height - 1.0
        );

        dc.PushGuidelineSet(BuildGuidelineSet(labelRect, _borderPen.Thickness));
        dc.DrawRectangle(Brushes.White, _borderPen, labelRect);
        dc.Pop();

        dc.PushGuidelineSet(BuildGuidelineSet(innerRect, _borderPen.Thickness));
        dc.DrawRectangle(SystemColors.HighlightBrush, null, innerRect);
        dc.Pop();

        // Create FormattedText with the name of the channel.
        // width of the rect is height for the text, and height of the rect is width for the text.
        FormattedText formatedText = GetFormattedText(label.Channel.Name, Brushes.White, 10);
        formatedText.MaxTextWidth = innerRect.Height;
        formatedText.MaxTextHeight = innerRect.Width;

        // Push tranformation by ninety degrees for rotated text.
        dc.PushTransform(new RotateTransform(-90.0));
        dc.PushTransform(new TranslateTransform(-innerRect.Height, 2.0));

        dc.DrawText(formatedText, new Point(0.0, 0.0));

        // Pop the transformations.
        dc.Pop();
        dc.Pop();
    }

    /// <summary>Vykresluje kolabsovany label.</summary>
    /// <param name="dc">Context vykreslovani.</param>
    /// <param name="label">Model reprezentujici label pro vykresleni.</param>
    private void RenderLabelCollapsed(DrawingContext dc, ChannelDescription label)
    {
        var labelRect = new Rect(new Size(LabelWidth, 10d));
        var innerRect = Rect.Inflate(labelRect, -1.0, -1.0);

        dc.PushGuidelineSet(BuildGuidelineSet(labelRect, _borderPen.Thickness));
        Geometry borderGeometry = BuildLabelBorderGeometry(labelRect, IsLastLabel);
        dc.DrawGeometry(null, _borderPen, borderGeometry);
        dc.Pop();

        dc.PushGuidelineSet(BuildGuidelineSet(innerRect, _borderPen.Thickness));
        dc.DrawRectangle(Brushes.White, null, innerRect);
        dc.Pop();

        // Collapsed rows have room for one short line, so the nick is preferred when it has
        // visible text.
        var name = label.Channel.Nick.IsVisible() ? label.Channel.Nick : label.Channel.Name;

        FormattedText formattedText = GetFormattedText(name, _foreground!, 8);

        dc.PushClip(new RectangleGeometry(innerRect));
        dc.DrawText(formattedText, new Point(2, -1));
        dc.Pop();
    }

    /// <summary>Event kliknuti na label.</summary>
    /// <param name="sender">Objekt kterej to vyvolal.</param>
    /// <param name="e">Parametry eventu.</param>
    private void ChannelLabelVisual_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        _isCollapsed = !Label!.IsCollapsed;
        // Stores collapse state on the shared model so the host can resize the row before the
        // event reaches it.
        Label!.IsCollapsed = _isCollapsed;

        ChannelLabelCollapsed();
    }
}
