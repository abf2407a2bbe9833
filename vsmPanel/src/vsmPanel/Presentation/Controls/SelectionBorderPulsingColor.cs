using System;
using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Implements a selection border effect which fades between two colors
/// </summary>
public class SelectionBorderPulsingColor : SelectionBorderBase
{
    /// <summary>
    /// Color1 DependencyProperty
    /// </summary>
    public static readonly DependencyProperty Color1Property = DependencyProperty.Register("Color1", typeof(Color), typeof(SelectionBorderPulsingColor),
        new FrameworkPropertyMetadata(Colors.Black));

    /// <summary>
    /// Color2 DependencyProperty
    /// </summary>
    public static readonly DependencyProperty Color2Property = DependencyProperty.Register("Color2", typeof(Color), typeof(SelectionBorderPulsingColor),
        new FrameworkPropertyMetadata(Colors.White));

    /// <summary>
    /// CurrentFadeColor DependencyProperty
    /// </summary>
    public static readonly DependencyProperty CurrentFadeColorProperty = DependencyProperty.Register("CurrentFadeColor", typeof(Color), typeof(SelectionBorderPulsingColor),
        new FrameworkPropertyMetadata(Colors.Transparent));

    /// <summary>
    /// Guards against adding the handler twice when IsActive is set and then Loaded fires, since
    /// every extra handler would run on each animation tick.
    /// </summary>
    private bool _hasSubscribedToAnimation;

    static SelectionBorderPulsingColor()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionBorderPulsingColor), new FrameworkPropertyMetadata(typeof(SelectionBorderPulsingColor)));
    }

    /// <summary>
    /// Gets or sets the first animation color
    /// </summary>
    public Color Color1
    {
        get => (Color)GetValue(Color1Property);
        set => SetValue(Color1Property, value);
    }

    /// <summary>
    /// Gets or sets the second animation color
    /// </summary>
    public Color Color2
    {
        get => (Color)GetValue(Color2Property);
        set => SetValue(Color2Property, value);
    }

    /// <summary>
    /// Gets or sets the animated color
    /// </summary>
    public Color CurrentFadeColor
    {
        get => (Color)GetValue(CurrentFadeColorProperty);
        set => SetValue(CurrentFadeColorProperty, value);
    }

    /// <summary>
    /// Subscribes to selection border animation
    /// </summary>
    protected override void SubscribeToAnimation()
    {
        if (!_hasSubscribedToAnimation)
        {
            _hasSubscribedToAnimation = true;
            SelectionBorderAnimation.Instance.AutoReverseAnimationValueChanged += OnAutoReverseAnimationValueChanged;
        }
    }

    /// <summary>
    /// Unsubscribes from selection border animation
    /// </summary>
    protected override void UnsubscribeFromAnimation()
    {
        // Removing a handler that was never added does nothing, so this is fine to call when
        // unloading a border that was never active.
        _hasSubscribedToAnimation = false;

        SelectionBorderAnimation.Instance.AutoReverseAnimationValueChanged -= OnAutoReverseAnimationValueChanged;
    }

    private void OnAutoReverseAnimationValueChanged(object? sender, EventArgs e)
    {
        // Ticks can still arrive after unloading or deactivating, until the unsubscribe happens;
        // they are ignored here.
        if (IsLoaded && IsActive)
        {
            // reflect the parent event
            double value = ((SelectionBorderAnimation)sender!).AutoReverseAnimationValue;

            // get the original color values to be interpolated
            Color color1 = Color1;
            Color color2 = Color2;

            // calculate the maximum value range for each color component
            int deltaAlpha = color2.A - color1.A;
            // The deltas are signed ints, so fading from a lighter to a darker channel goes
            // downward without wrapping.
            int deltaRed = color2.R - color1.R;
            int deltaGreen = color2.G - color1.G;
            int deltaBlue = color2.B - color1.B;

            // set the current fade color
            CurrentFadeColor = Color.FromArgb((byte)(color1.A + deltaAlpha * value), (byte)(color1.R + deltaRed * value),
                (byte)(color1.G + deltaGreen * value), (byte)(color1.B + deltaBlue * value));
        }
    }
}
