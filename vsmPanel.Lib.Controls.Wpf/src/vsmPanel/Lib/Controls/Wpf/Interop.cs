using System.Windows;
using System.Windows.Interop;
using vsmPanel.Lib.Interop;
namespace vsmPanel.Lib.Controls.Wpf
{
    public static class Interop
    {
        public static void SetMouseCursorPosition(Point position, UIElement relativeTo)
        {
            var source = (HwndSource)PresentationSource.FromVisual(relativeTo);
            position = relativeTo.PointToScreen(position);
            // PointToScreen returns coordinates scaled to the screen's DPI, and SetCursorPos needs
            // physical pixels, so the device transform is applied. The element must be connected
            // to a window, or the source is null.
            position = source.CompositionTarget.TransformToDevice.Transform(position);
            PInvoke.SetCursorPos((int)position.X, (int)position.Y);
        }
    }
}
