using System;
using System.Drawing;

namespace vsmPanel.Presentation.WindowsForms.Extensions
{
    /// <summary>
    /// Brightness helpers for Windows Forms colours; alpha is kept.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Dark when the perceived brightness (ITU-R BT.601 weights) is below half.
        /// </summary>
        public static bool IsDark(this Color color)
            => (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) < 128;

        /// <summary>
        /// Moves each channel the given share (0..1) of the way towards white.
        /// </summary>
        public static Color Lighten(this Color color, double amount)
            => Color.FromArgb(color.A, Toward(color.R, 255, amount), Toward(color.G, 255, amount), Toward(color.B, 255, amount));

        /// <summary>
        /// Moves each channel the given share (0..1) of the way towards black.
        /// </summary>
        public static Color Darken(this Color color, double amount)
            => Color.FromArgb(color.A, Toward(color.R, 0, amount), Toward(color.G, 0, amount), Toward(color.B, 0, amount));

        private static int Toward(byte channel, int target, double amount)
            => (int)Math.Round(channel + (target - channel) * Math.Clamp(amount, 0.0, 1.0));
    }
}
