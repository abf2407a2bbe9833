/*
 * Shows streamed images for the gadget keyed by ImageViewGadgetRsn. While loaded, it listens to
 * the kernel's image dispatcher. Each batch it receives is queued to the UI thread, looked up by
 * that key, and drawn into the template's ImageStreamCanvas with the stretch mode taken from the
 * proxy. OnApplyTemplate takes the proxy from DataContext and finds the template parts, and the
 * handlers use those fields. Unloading clears the proxy's stream flag and stops listening.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using vsmPanel.Core;

namespace vsmPanel.Presentation.Controls;

using vsmPanel.PresentationBinding;

[TemplatePart(Name = "PART_RenderHost", Type = typeof(Canvas))]
public class ImageView : Control
{
  /// <summary>
  /// The default key of 0 is used until a value is set.
  /// </summary>
  public static readonly DependencyProperty ImageViewGadgetRsnProperty = DependencyProperty.Register(nameof(ImageViewGadgetRsn), typeof(ulong), typeof(ImageView), new PropertyMetadata(0ul));

  static ImageView()
  {
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageView), new FrameworkPropertyMetadata(typeof(ImageView)));
  }

  private readonly object _sync = new object();


  private ImageStreamCanvas _renderHost;
  private ImagePageItemProxy _proxy;
  private Image _image;

  public ImageView()
  {
    Loaded += ImageView_Loaded;
    Unloaded += ImageView_Unloaded;
  }

  public ulong ImageViewGadgetRsn
  {
    get => (ulong)GetValue(ImageViewGadgetRsnProperty);
    set => SetValue(ImageViewGadgetRsnProperty, value);
  }

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();

    _proxy = DataContext as vsmPanel.PresentationBinding.ImagePageItemProxy;
    _image = GetTemplateChild("PART_ImageHost") as Image;
    _renderHost = GetTemplateChild("PART_RenderHost") as ImageStreamCanvas;
  }

  private Stretch GetStretchMode()
  {
    // Codes 0 to 3 map to None, Fill, Uniform and UniformToFill. Any other code falls back to
    // None.
    switch (_proxy.StretchMode)
    {
      case 0:
        return Stretch.None;
      case 1:
        return Stretch.Fill;
      case 2:
        return Stretch.Uniform;
      case 3:
        return Stretch.UniformToFill;
    }

    return Stretch.None;
  }

  private void ImageView_Loaded(object sender, RoutedEventArgs e)
  {
    Kernel.Instance.ImageDataDispatcher.ImageReceived += ImageDataDispatcher_ImageReceived;
  }

  private void ImageView_Unloaded(object sender, RoutedEventArgs e)
  {
    _proxy.IsStream = false;

    Kernel.Instance.ImageDataDispatcher.ImageReceived -= ImageDataDispatcher_ImageReceived;
  }

  private void ImageDataDispatcher_ImageReceived(object sender, ImageDataDispatcher.ImageReceivedEventArgs e)
  {
    // The event is handled on the control's dispatcher, because WPF elements and the canvas may
    // only be touched on their own thread.
    Dispatcher.BeginInvoke(() =>
    {
      ImageSource imageSource = null;

      // A batch with no image for this key is ignored. The first matching image marks the proxy as
      // streaming.
      if (e.Images.TryGetValue(ImageViewGadgetRsn, out imageSource))
      {
        if (!_proxy.IsStream)
        {
          _proxy.IsStream = true;
        }

        // The control's actual size is the drawing area, so the image is fitted to the control as
        // it is laid out now.
        _renderHost.Render(imageSource, GetStretchMode(), ActualWidth, ActualHeight);
      }
    });
  }

  private void Proxy_ImageUpdated(object sender, EventArgs e)
  {
    _renderHost.Render(_proxy.Image, GetStretchMode(), ActualWidth, ActualHeight);
  }
}
