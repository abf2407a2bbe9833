/*
 * Hosts a TextViewCanvas from the control template and forwards four dependency properties to it:
 * text color, text, font and alignment. Each property-changed callback passes the new value on
 * only after the template has been applied. Until then the values stay on the dependency
 * properties, and OnApplyTemplate copies all of them across in one pass. The canvas does all
 * drawing, so the control's only render state is the canvas reference.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls;

[TemplatePart(Name = "PART_Content", Type = typeof(ContentControl))]
public class TextView : Control
{
    public static readonly System.Windows.DependencyProperty TextColorProperty;
    public static readonly System.Windows.DependencyProperty TextProperty;
    public static readonly System.Windows.DependencyProperty FontProperty;
    public static readonly System.Windows.DependencyProperty TextAlignmentProperty;

    /// <summary>
    /// Null until OnApplyTemplate finds a TextViewCanvas named renderHost in the template. Every
    /// property callback checks it before forwarding a value.
    /// </summary>
    private TextViewCanvas? _renderHost;

    static TextView()
    {
        // Points the default style key at this type, so WPF looks up the control's template in the
        // theme style keyed by TextView.
        System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextView), new FrameworkPropertyMetadata(typeof(TextView)));

        TextColorProperty = System.Windows.DependencyProperty.Register(
            nameof(TextColor),
            typeof(Brush),
            typeof(TextView),
            new PropertyMetadata(
                Brushes.Black,
                (obj, e) =>
                {
                    // A null or non-Brush new value is not forwarded, so the canvas keeps the
                    // color it already has.
                    if (((obj as TextView) is {} self) && 
                        (self.RenderHost is not null) &&
                        ((e.NewValue as Brush) is {} brush))
                        self.RenderHost.TextColor = brush;
                }));

        TextProperty = System.Windows.DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(TextView),
            new PropertyMetadata(
                string.Empty,
                (obj, e) =>
                {
                    // Redraw ignores a null string, so setting Text to null leaves the previous
                    // text drawn.
                    if (((obj as TextView) is {} self) && 
                        (self.RenderHost is not null))
                        self.RenderHost.Redraw(e.NewValue as string);
                }));

        // Registered under the name TextViewFont to match the CLR wrapper property. The default
        // Invalid font has size 0, which the canvas treats as having no font, so nothing is drawn.
        FontProperty = System.Windows.DependencyProperty.Register(
            name: "TextViewFont",
            propertyType: typeof(TextViewFont),
            ownerType: typeof(TextView),
            typeMetadata: new FrameworkPropertyMetadata(
                TextViewFont.Invalid,
                (obj, e) =>
                {
                    if (((obj as TextView) is {} self) && 
                        (self.RenderHost is not null) &&
                        ((e.NewValue as TextViewFont) is {} font))
                        self.RenderHost.Font = font;
                }));
        
        TextAlignmentProperty = System.Windows.DependencyProperty.Register(
            name: nameof(TextAlignment),
            propertyType: typeof(TextAlignment),
            ownerType: typeof(TextView),
            typeMetadata: new PropertyMetadata(
                defaultValue: TextAlignment.Left,
                (obj, e) =>
                {
                    if (((obj as TextView) is {} self) &&
                        (self.RenderHost is not null))
                    {
                        self.RenderHost.TextAlignment = (TextAlignment)e.NewValue;
                    }
                }));
    }
    
    public Brush? TextColor
    {
        get => (Brush?)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public TextViewFont? TextViewFont
    {
        get => (TextViewFont?)GetValue(FontProperty);
        set => SetValue(FontProperty, value);
    }

    public TextAlignment TextAlignment
    {
        get => (TextAlignment)GetValue(TextAlignmentProperty);
        set => SetValue(TextAlignmentProperty, value);
    }
    
    public TextViewCanvas? RenderHost => _renderHost;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Looks up the canvas by the name renderHost. If the template has no such element, the
        // control draws nothing and later property changes are dropped.
        _renderHost = GetTemplateChild("renderHost") as TextViewCanvas;
        if (_renderHost is not null)
        {
            _renderHost.TextColor = TextColor;
            _renderHost.Font = TextViewFont;
            _renderHost.TextAlignment = TextAlignment;
            // Text goes through Redraw rather than a setter. A null Text leaves the canvas text
            // unset, and OnRender then draws nothing.
            _renderHost.Redraw(Text);
        }
    }
}
