/*
 * Draws one image into a DrawingVisual that the canvas exposes as its only visual child, scaling
 * and placing it by a Stretch mode within a given width and height. Each Render call reopens that
 * visual, replacing whatever it drew before.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls;

public sealed class ImageStreamCanvas : Canvas
{
  private readonly DrawingVisual _renderHost = new DrawingVisual();

  public ImageStreamCanvas()
  {
    VisualBitmapScalingMode = BitmapScalingMode.HighQuality;
    // Adding the visual as a child and overriding VisualChildrenCount and GetVisualChild puts it
    // in the visual tree, so its drawing is shown.
    AddVisualChild(_renderHost);
  }

  public void Render(ImageSource image, Stretch stretch, double width, double height)
  {
    // A null image returns early, so the previous drawing stays on screen.
    if (image is null)
      return;

    // RenderOpen discards the old content, and disposing the context commits the new drawing.
    using var drawingContext = _renderHost.RenderOpen();

    double imageActualWidth = image.Width;
    double imageActualHeight = image.Height;

    switch (stretch)
    {
      case Stretch.Fill:
      {
        drawingContext.DrawImage(image, new Rect(0, 0, width, height));
      }
      break;
      case Stretch.Uniform:
      {
        // The smaller scale fits the whole image. For example, a 200x100 image in 400x400 gets
        // scale 2, so it is drawn at 400x200 with x 0 and y 100.
        double scaleUniform = Math.Min(width / imageActualWidth, height / imageActualHeight);
        double scaledDisplayWidthUniform = imageActualWidth * scaleUniform;
        double scaledDisplayHeightUniform = imageActualHeight * scaleUniform;
        double xUniform = (width - scaledDisplayWidthUniform) * 0.5;
        double yUniform = (height - scaledDisplayHeightUniform) * 0.5;

        drawingContext.DrawImage(image, new Rect(xUniform, yUniform, scaledDisplayWidthUniform, scaledDisplayHeightUniform));
      }
      break;
      case Stretch.UniformToFill:
      {
        var rect = new Rect(0, 0, width, height);

        // The larger scale covers the whole area. The same 200x100 image gets scale 4, so it is
        // drawn at 800x400 at x -200, and the clip below cuts off the overflow.
        double scaleUniformToFill = Math.Max(width / imageActualWidth, height / imageActualHeight);
        double scaledDisplayWidthUniformToFill = imageActualWidth * scaleUniformToFill;
        double scaledDisplayHeightUniformToFill = imageActualHeight * scaleUniformToFill;
        double xUniformToFill = (width - scaledDisplayWidthUniformToFill) * 0.5;
        double yUniformToFill = (height - scaledDisplayHeightUniformToFill) * 0.5;

        drawingContext.PushClip(new RectangleGeometry(rect));

        drawingContext.DrawImage(image, new Rect(xUniformToFill, yUniformToFill, scaledDisplayWidthUniformToFill, scaledDisplayHeightUniformToFill));
      }
      break;
      default:
      {
        var rect = new Rect(0, 0, width, height);

        drawingContext.PushClip(new RectangleGeometry(rect));
        // Any other mode draws the image at its own size from the top-left corner, clipped to the
        // area.
        drawingContext.DrawImage(image, new Rect(0, 0, imageActualWidth, imageActualHeight));
      }
      break;
    }
  }

  protected override int VisualChildrenCount => 1;

  /// <summary>
  /// The index is ignored because there is only ever this one child.
  /// </summary>
  protected override Visual GetVisualChild(int index)
  {
    return _renderHost;
  }    
}
