using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Interaction logic for ImageMap.xaml
/// </summary>
public partial class ImageMap : UserControl
{
  /// <summary>
  /// Constructor
  /// </summary>
  public ImageMap()
  {
    InitializeComponent();

    Loaded += OnLoaded;
  }

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    // The panel context is fetched on Loaded, so a press handled before the control is loaded
    // would find it still null.
    _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
  }

  /// <summary>
  /// Press and release each send their own message carrying the region's button index; the remote
  /// side sees the pair as one button hold.
  /// </summary>
  private void imageRegionButton_Press(object sender, MouseButtonEventArgs e)
  {
    if (sender is FrameworkElement item && item.DataContext is ImageMapRegion imageMapRegion)
    {
      PanelButtonMessage panelButtonMessage = new PanelButtonMessage(RemoteMessageHint.PanelButtonPress)
      {
        ButtonIndex = imageMapRegion.ButtonIndex
      };
      _panelContext.RaiseDispatchRemoteMessage(this, panelButtonMessage);
      // The region holds the mouse until the release, so a release outside it still arrives;
      // the press is handled here, so it does not go on to drag the window.
      item.CaptureMouse();
      e.Handled = true;
    }
  }

  private void imageRegionButton_Release(object sender, MouseButtonEventArgs e)
  {
    if (sender is FrameworkElement item && item.DataContext is ImageMapRegion imageMapRegion)
    {
      PanelButtonMessage panelButtonMessage = new PanelButtonMessage(RemoteMessageHint.PanelButtonRelease)
      {
        ButtonIndex = imageMapRegion.ButtonIndex
      };
      _panelContext.RaiseDispatchRemoteMessage(this, panelButtonMessage);
      item.ReleaseMouseCapture();
    }
  }

  private PanelContext _panelContext;
}
