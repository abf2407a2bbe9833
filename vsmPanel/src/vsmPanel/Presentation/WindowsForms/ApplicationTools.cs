/*
 * Provides Windows Forms helpers for startup and for placing windows described by WPF Rect values.
 * MoveToScreen moves a rectangle to another monitor at the same offset from its corner, and
 * TryParseRect reads a size or a full rectangle from a comma-separated string.
 */
using System.Windows;
using System.Windows.Forms;
using Lanrotor.Common.Validation;
using vsmPanel;
using Application = System.Windows.Forms.Application;

namespace vsmPanel.Presentation.WindowsForms;

internal static class ApplicationTools
{
    public static void Startup()
    {
        Application.EnableVisualStyles();
    }

    /// <summary>
    /// Converts rect to pixels with the ratio of the virtual screen's unit size to its pixel size,
    /// finds the screen that holds it, and moves it to the same offset on the target screen before
    /// converting back. For example, 3840 pixels over 2560 units gives a factor of 2/3, so X = 100
    /// becomes 150 pixels. Width and height come back unchanged, and an index past the last screen
    /// returns rect as it was.
    /// </summary>
    public static Rect MoveToScreen(Rect rect, int screenIndex)
    {
        Contract.Argument(screenIndex >= 0, nameof(screenIndex), "screenIndex must be >= zero");

        if (screenIndex < Screen.AllScreens.Length)
        {
            double deviceWidth = SystemInformation.VirtualScreen.Width;
            double deviceHeight = SystemInformation.VirtualScreen.Height;
            double dipWidth = SystemParameters.VirtualScreenWidth;
            double dipHeight = SystemParameters.VirtualScreenHeight;

            double xScaleFactor = dipWidth / deviceWidth;
            double yScaleFactor = dipHeight / deviceHeight;

            System.Drawing.Rectangle drawRect = new System.Drawing.Rectangle(
                (int)(rect.X / xScaleFactor),
                (int)(rect.Y / yScaleFactor),
                (int)(rect.Width / xScaleFactor),
                (int)(rect.Height / yScaleFactor));

            Screen currentScreen = Screen.FromRectangle(drawRect);
            Screen targetScreen = Screen.AllScreens[screenIndex];

            int offsetX = drawRect.X - currentScreen.Bounds.X;
            int offsetY = drawRect.Y - currentScreen.Bounds.Y;

            drawRect = new System.Drawing.Rectangle(
                targetScreen.Bounds.X + offsetX,
                targetScreen.Bounds.Y + offsetY,
                drawRect.Width,
                drawRect.Height);

            rect = new Rect(drawRect.X * xScaleFactor, drawRect.Y * yScaleFactor, rect.Width, rect.Height);
        }

        return rect;
    }

    /// <summary>
    /// Accepts "width,height" at 0,0 or "x,y,width,height", and every part must parse as ushort, so
    /// negatives fail; "800,600" gives (0,0,800,600). On failure it returns false, with rect set to
    /// the work area's size at 0,0.
    /// </summary>
    public static bool TryParseRect(string args, out Rect rect)
    {
        ushort x, y, width, height;
        string[] parts = args.Split(',');
        if ((parts.Length == 2)
            && ushort.TryParse(parts[0], out width)
            && ushort.TryParse(parts[1], out height))
        {
            rect = new Rect(0, 0, width, height);
            return true;
        }

        if ((parts.Length == 4) &&
            ushort.TryParse(parts[0], out x) &&
            ushort.TryParse(parts[1], out y) &&
            ushort.TryParse(parts[2], out width) &&
            ushort.TryParse(parts[3], out height))
        {
            rect = new Rect(x, y, width, height);
            return true;
        }

        rect = new Rect(0, 0, SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);
        return false;
    }
}
