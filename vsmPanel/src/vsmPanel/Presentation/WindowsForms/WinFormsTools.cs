using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using vsmPanel.Lib.Controls.Forms.Drawing;

namespace vsmPanel.Presentation.WindowsForms
{
	/// <summary>
	/// Drawing and conversion helpers shared by the Windows Forms scheduler and slider controls.
	/// </summary>
	public static class WinFormsTools
	{
		/// <summary>
		/// The scale of a document view drawn at its natural size.
		/// </summary>
		public static PointF IdentityScale => new PointF(1f, 1f);

		/// <summary>
		/// Draws a shaded button face like TouchButton's design: a vertical gradient from light to
		/// dark (reversed when pressed) inside a dark border. The "Slim" design is shaded more
		/// softly than any other.
		/// </summary>
		public static void DrawDesignButton(Graphics g, string design, Rectangle rect, bool pressed)
		{
			byte shade = design == "Slim" ? (byte)20 : (byte)40;
			Color face = SystemColors.Control;
			Color light = UiTools.LightenColor(face, shade);
			Color dark = UiTools.DarkenColor(face, shade);
			var rcFace = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);

			if (rcFace.Width <= 0 || rcFace.Height <= 0)
			{
				return;
			}

			using (Brush brushFace = new LinearGradientBrush(rcFace, pressed ? dark : light, pressed ? light : dark, LinearGradientMode.Vertical))
			using (Pen penBorder = new Pen(UiTools.DarkenColor(face, 90)))
			{
				g.FillRectangle(brushFace, rcFace);
				g.DrawRectangle(penBorder, rcFace);
			}
		}

		/// <summary>
		/// A time span as a time of day for a time-only DateTimePicker, on the picker's minimum date
		/// (its Value.TimeOfDay gives the span back).
		/// </summary>
		public static System.DateTime TimeSpanToTime(System.TimeSpan span)
		{
			return DateTimePicker.MinimumDateTime.Date + span;
		}
	}
}
