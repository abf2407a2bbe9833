/*
 * Renders a visual into a bitmap at a chosen resolution, and finds the Window that hosts a visual.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lanrotor.Common.Validation;

namespace vsmPanel.Lib.Controls.Wpf.Extensions
{
	public static class VisualExtensions
	{
		public static BitmapSource Capture(this Visual visual, double dpiX, double dpiY)
		{
			// Checks

			Contract.ArgumentNotNull(visual, nameof(visual));
			Contract.Argument(dpiX > 0, nameof(dpiX), "dpiX must be greater than zero");
			Contract.Argument(dpiY > 0, nameof(dpiY), "dpiY must be greater than zero");

			// Algorithm
			//-------------------------
			// https://learn.microsoft.com/dotnet/desktop/wpf/graphics-multimedia/drawing-objects-overview
			// https://learn.microsoft.com/dotnet/desktop/wpf/graphics-multimedia/how-to-render-a-wpf-visual-to-a-bitmap
			// https://learn.microsoft.com/dotnet/desktop/wpf/graphics-multimedia/how-to-encode-a-png-file

			var rect = VisualTreeHelper.GetDescendantBounds(visual);
			// Pixel size scales the visual's bounds from 96 DPI units, and the casts truncate.
			// Bounds 200 wide at 192 DPI give 400 pixels.
			var bitmap = new RenderTargetBitmap(
				(int)(rect.Width * dpiX / 96),
				(int)(rect.Height * dpiY / 96),
				dpiX, dpiY, PixelFormats.Pbgra32);

			var drawingVisual = new DrawingVisual();
			using (var drawingContext = drawingVisual.RenderOpen())
			{
				// Painting the visual through a VisualBrush into a rectangle at the origin places
				// its content at the bitmap's top-left corner, even when its bounds start at an
				// offset.
				var brush = new VisualBrush(visual);
				drawingContext.DrawRectangle(brush, null, new Rect(new Point(), rect.Size));
			}

			bitmap.Render(drawingVisual);

			return bitmap;
		}

		public static Window? GetParentWindow(this Visual visual)
		{
			Contract.ArgumentNotNull(visual, nameof(visual));

			// Returns null when the visual is not connected to a presentation source, or when that
			// source's root is not a Window.
			PresentationSource source = PresentationSource.FromVisual(visual);
			if (source == null)
				return null;
			return source.RootVisual as Window;
		}
	}
}
