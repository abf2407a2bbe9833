using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Implements a base control for building selection border effects
/// </summary>
public abstract class SelectionBorderBase : Control
{
    /// <summary>
    /// Animation subscription is tied to load state, so an unloaded border never stays attached to
    /// the shared animation instance.
    /// </summary>
    public SelectionBorderBase()
    {
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the border will be drawn
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(SelectionBorderBase),
        new FrameworkPropertyMetadata(false, (obj, e) =>
        {
            // Switching IsActive subscribes or unsubscribes straight away; subclasses have to cope
            // with repeated calls and with being called before the control is loaded.
            SelectionBorderBase ctrl = (SelectionBorderBase)obj;

            if ((bool)e.NewValue)
            {
                ctrl.SubscribeToAnimation();
            }
            else
            {
                ctrl.UnsubscribeFromAnimation();
            }
        }));

    /// <summary>
    /// Gets or sets a value indicating whether the border will be drawn
    /// </summary>
    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    /// <summary>
    /// Gets or sets the corner radius of the border
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        Border.CornerRadiusProperty.AddOwner(typeof(SelectionBorderBase), new FrameworkPropertyMetadata(new CornerRadius(0)));

    /// <summary>
    /// Gets or sets the corner radius of the border
    /// </summary>
    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    /// <summary>
    /// Subscribes to selection border animation
    /// </summary>
    protected abstract void SubscribeToAnimation();

    /// <summary>
    /// Unsubscribes from selection border animation
    /// </summary>
    protected abstract void UnsubscribeFromAnimation();

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // An active border that is loaded again subscribes again, after the unsubscribe on unload.
        if (IsActive)
        {
            SubscribeToAnimation();
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // This always unsubscribes, whatever IsActive is; the subclasses make this harmless when
        // nothing was subscribed.
        UnsubscribeFromAnimation();
    }
}
