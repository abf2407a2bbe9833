using System;
using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Implements a selection border which uses a rotating light effect
/// </summary>
public class SelectionBorderRotatingLight : SelectionBorderBase
{
    /// <summary>
    /// Color1 DependencyProperty
    /// </summary>
    public static readonly DependencyProperty Color1Property = DependencyProperty.Register("Color1", typeof(Color), typeof(SelectionBorderRotatingLight),
        new FrameworkPropertyMetadata(Colors.Black));

    /// <summary>
    /// Color2 DependencyProperty
    /// </summary>
    public static readonly DependencyProperty Color2Property = DependencyProperty.Register("Color2", typeof(Color), typeof(SelectionBorderRotatingLight),
        new FrameworkPropertyMetadata(Colors.White));

    /// <summary>
    /// LightRotationAngle DependencyProperty
    /// </summary>
    public static readonly DependencyProperty LightRotationAngleProperty = DependencyProperty.Register("LightRotationAngle", typeof(double), typeof(SelectionBorderRotatingLight),
        new FrameworkPropertyMetadata(0.0, (obj, e) => { }, (obj, value) => Math.Min(360, Math.Max(0, (double)value))));

    private bool _hasSubscribedToAnimation;

    static SelectionBorderRotatingLight()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionBorderRotatingLight), new FrameworkPropertyMetadata(typeof(SelectionBorderRotatingLight)));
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
    /// Gets or sets the animated linear value
    /// </summary>
    public double LightRotationAngle
    {
        get => (double)GetValue(LightRotationAngleProperty);
        set => SetValue(LightRotationAngleProperty, value);
    }

    /// <summary>
    /// Subscribes to selection border animation
    /// </summary>
    protected override void SubscribeToAnimation()
    {
        if (!_hasSubscribedToAnimation)
        {
            _hasSubscribedToAnimation = true;
            SelectionBorderAnimation.Instance.LinearAnimationValueChanged += OnLinearAnimationValueChanged;
        }
    }

    /// <summary>
    /// Unsubscribes from selection border animation
    /// </summary>
    protected override void UnsubscribeFromAnimation()
    {
        _hasSubscribedToAnimation = false;

        SelectionBorderAnimation.Instance.LinearAnimationValueChanged -= OnLinearAnimationValueChanged;
    }

    private void OnLinearAnimationValueChanged(object? sender, EventArgs e)
    {
        if (IsLoaded && IsActive)
        {
            // reflect the parent event
            double value = ((SelectionBorderAnimation)sender!).LinearAnimationValue;

            // convert the value to the rotation angle
            LightRotationAngle = value * 360;
        }
    }
}
