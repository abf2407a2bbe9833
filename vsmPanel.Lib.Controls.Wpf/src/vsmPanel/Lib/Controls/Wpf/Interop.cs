using System.Windows;
using vsmPanel.Lib.Interop;
namespace vsmPanel.Lib.Controls.Wpf
{
    public static class Interop
    {
        public static void SetMouseCursorPosition(Point position, UIElement relativeTo)
        {
            // PointToScreen already returns physical screen pixels, which SetCursorPos needs. The
            // element must be connected to a window.
            position = relativeTo.PointToScreen(position);
            PInvoke.SetCursorPos((int)position.X, (int)position.Y);
        }
    }
}
