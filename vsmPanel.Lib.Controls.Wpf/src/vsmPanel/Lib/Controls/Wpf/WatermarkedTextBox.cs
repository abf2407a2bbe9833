/*
 * Extends TextBox with a hint TextBlock taken from the template part PART_Watermark, shown only
 * while the box lacks keyboard focus and its Text fails the IsVisible check. Applying a template
 * rebinds the part's text, brush and font size to the Watermark, WatermarkForeground and
 * WatermarkFontSize properties. Focus gain, focus loss and text edits each recompute its
 * visibility. The result is mirrored into the read-only IsWatermarkVisible so styles and bindings
 * can react to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Lib.Controls.Wpf;

[TemplatePart(Name = "PART_Watermark", Type = typeof(TextBlock))]
public class WatermarkedTextBox : TextBox
{
    /// <summary>
    /// Stays null when the template has no TextBlock named PART_Watermark; every method that uses
    /// it checks for null first, so the box still works as a plain TextBox.
    /// </summary>
    private TextBlock? _watermark;

    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkedTextBox),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty WatermarkForegroundProperty =
        DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(WatermarkedTextBox),
            new FrameworkPropertyMetadata(
                SystemColors.GrayTextBrush));

    /// <summary>
    /// The default of 8pt converts to about 10.67 device-independent pixels.
    /// </summary>
    public static readonly DependencyProperty WatermarkFontSizeProperty=
        DependencyProperty.Register("WatermarkFontSize", typeof(double), typeof(WatermarkedTextBox),
            new FrameworkPropertyMetadata(WpfUtility.GetFontSize("8pt")));

    /// <summary>
    /// Registered read-only, so only this class can change the value through the private setter,
    /// while others read or bind it through IsWatermarkVisibleProperty.
    /// </summary>
    private static readonly DependencyPropertyKey IsWatermarkVisiblePropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(IsWatermarkVisible), typeof(bool), typeof(WatermarkedTextBox),
            new PropertyMetadata(false));

    public static readonly DependencyProperty IsWatermarkVisibleProperty = IsWatermarkVisiblePropertyKey.DependencyProperty;

    public string Watermark
    {
        get => (string)GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public Brush WatermarkForeground
    {
        get => (Brush)GetValue(WatermarkForegroundProperty);
        set => SetValue(WatermarkForegroundProperty, value);
    }

    public double WatermarkFontSize
    {
        get => (double)GetValue(WatermarkFontSizeProperty);
        set => SetValue(WatermarkFontSizeProperty, value);
    }

    public bool IsWatermarkVisible
    {
        get => (bool)GetValue(IsWatermarkVisibleProperty);
        private set => SetValue(IsWatermarkVisiblePropertyKey, value);
    }

    static WatermarkedTextBox()
    {
        // Makes WPF look up the theme style for this type instead of the TextBox style, which is
        // where the template with PART_Watermark comes from.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(typeof(WatermarkedTextBox)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        AttachVisualTree();
    }

    protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        UpdateWatermark();
    }

    protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        UpdateWatermark();
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        UpdateWatermark();
    }

    private void AttachVisualTree()
    {
        // Clears the bindings on the previously found part before the reference is replaced, so an
        // old TextBlock stops tracking this control's properties.
        DetachVisualTree();
        _watermark = GetTemplateChild("PART_Watermark") as TextBlock;
        if (_watermark != null)
        {
            _watermark.SetTemplateBinding(TextBlock.TextProperty, WatermarkProperty.Name);
            _watermark.SetTemplateBinding(TextBlock.ForegroundProperty, WatermarkForegroundProperty.Name);
            _watermark.SetTemplateBinding(TextBlock.FontSizeProperty, WatermarkFontSizeProperty.Name);
        }

        // Syncs visibility right away, because no focus or text event may arrive before the new
        // template is shown.
        UpdateWatermark();
    }

    private void DetachVisualTree()
    {
        if (_watermark != null)
        {
            _watermark.ClearBinding(TextBlock.TextProperty);
            _watermark.ClearBinding(TextBlock.ForegroundProperty);
            _watermark.ClearBinding(TextBlock.FontSizeProperty);
        }
    }

    private void UpdateWatermark()
    {
        if (_watermark != null)
        {
            // Hidden rather than Collapsed keeps the hint's layout space reserved; for example
            // empty text without focus gives Visible, and focusing the empty box gives Hidden.
            _watermark.Visibility = !Text.IsVisible() && !IsKeyboardFocused ? Visibility.Visible : Visibility.Hidden;
            IsWatermarkVisible = _watermark.Visibility == Visibility.Visible;
        }
    }
}
