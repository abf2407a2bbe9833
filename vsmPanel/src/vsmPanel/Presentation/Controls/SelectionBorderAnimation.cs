using System;
using System.Windows;
using System.Windows.Media.Animation;
using vsmPanel.Lib;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Implements a resource to animate selection borders
/// </summary>
public class SelectionBorderAnimation : Animatable
{
    /// <summary>
    /// The static instance
    /// </summary>
    public static readonly SelectionBorderAnimation Instance = new();

    /// <summary>
    /// AutoReverseAnimationValue DependencyProperty
    /// </summary>
    public static readonly DependencyProperty AutoReverseAnimationValueProperty = DependencyProperty.Register("AutoReverseAnimationValue", typeof(double), typeof(SelectionBorderAnimation),
        new PropertyMetadata(0d, (obj, e) => { ((SelectionBorderAnimation)obj).OnAutoReverseAnimationValueChanged(); }, (obj, value) => Math.Max(0, Math.Min(1, (double)value))));

    /// <summary>
    /// LinearAnimationValue DependencyProperty
    /// </summary>
    public static readonly DependencyProperty LinearAnimationValueProperty = DependencyProperty.Register("LinearAnimationValue", typeof(double), typeof(SelectionBorderAnimation),
        new PropertyMetadata(0d, (obj, e) => { ((SelectionBorderAnimation)obj).OnLinearAnimationValueChanged(); }, (obj, value) => Math.Max(0, Math.Min(1, (double)value))));

    /// <summary>
    /// Creates a new border animation controller
    /// </summary>
    private SelectionBorderAnimation()
    {
    }

    /// <summary>
    /// Gets or sets the animated auto reverse value
    /// </summary>
    public double AutoReverseAnimationValue
    {
        get => (double)GetValue(AutoReverseAnimationValueProperty);
        set => SetValue(AutoReverseAnimationValueProperty, value);
    }

    /// <summary>
    /// Occurs when the AutoReverseAnimationValue is changed
    /// </summary>
    private event EventHandler? InternalAutoReverseAnimationValueChanged;

    /// <summary>
    /// Occurs when the AutoReverseAnimationValue is changed
    /// </summary>
    public event EventHandler? AutoReverseAnimationValueChanged
    {
        // The animation starts with the first subscriber and stops when the last one leaves, so
        // nothing animates while no border is active.
        add
        {
            if (InternalAutoReverseAnimationValueChanged == null)
            {
                // One second from 0 to 1 with full acceleration, then reversed, gives a pulse that
                // speeds up toward 1 and repeats without end.
                DoubleAnimation animation = new(0, 1, PresentationUtility.Duration(1000))
                {
                    AccelerationRatio = 1,
                    RepeatBehavior = RepeatBehavior.Forever,
                    AutoReverse = true
                };

                BeginAnimation(AutoReverseAnimationValueProperty, animation);
            }

            InternalAutoReverseAnimationValueChanged += value;
        }
        remove
        {
            InternalAutoReverseAnimationValueChanged -= value;

            if (InternalAutoReverseAnimationValueChanged == null)
            {
                // Passing null removes the animation; the property then drops back to its base
                // value.
                BeginAnimation(AutoReverseAnimationValueProperty, null);
            }
        }
    }

    protected virtual void OnAutoReverseAnimationValueChanged()
    {
        InternalAutoReverseAnimationValueChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gets or sets the animated linear value
    /// </summary>
    public double LinearAnimationValue
    {
        get => (double)GetValue(LinearAnimationValueProperty);
        set => SetValue(LinearAnimationValueProperty, value);
    }

    /// <summary>
    /// Occurs when the LinearAnimationValue is changed
    /// </summary>
    private event EventHandler? InternalLinearAnimationValueChanged;

    /// <summary>
    /// Occurs when the LinearAnimationValue is changed
    /// </summary>
    public event EventHandler? LinearAnimationValueChanged
    {
        add
        {
            if (InternalLinearAnimationValueChanged == null)
            {
                // A three-second 0 to 1 ramp that restarts at 0; the frame rate is capped at 25 to
                // limit how often subscribers are called.
                DoubleAnimation animation = new(0, 1, PresentationUtility.Duration(3000))
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };

                Timeline.SetDesiredFrameRate(animation, 25);

                BeginAnimation(LinearAnimationValueProperty, animation);
            }

            InternalLinearAnimationValueChanged += value;
        }
        remove
        {
            InternalLinearAnimationValueChanged -= value;

            if (InternalLinearAnimationValueChanged == null)
            {
                BeginAnimation(LinearAnimationValueProperty, null);
            }
        }
    }

    protected virtual void OnLinearAnimationValueChanged()
    {
        InternalLinearAnimationValueChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Creates the instance core.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        // Returning this instead of a new object keeps any clone on the same singleton, so there
        // is only ever one animation clock for all subscribers.
        return this;
    }
}
