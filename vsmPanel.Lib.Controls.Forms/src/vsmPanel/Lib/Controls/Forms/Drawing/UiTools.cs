using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using vsmPanel.Lib.Drawing;

namespace vsmPanel.Lib.Controls.Forms.Drawing
{
	/// <summary>
	/// Some user interface helper methods.
	/// </summary>
	public static class UiTools
	{
		#region NormalizeRect(Rectangle rcRect)

		/// <summary>
		/// Return a "normalized" rectange that has a positive width and height
		/// and has the same visible size (intersection) as the given rect.
		/// </summary>
		/// <param name="rcRect">Rect to normalize.</param>
		/// <returns>Normalized version of the given rect.</returns>
		public static Rectangle NormalizeRect(Rectangle rcRect)
		{
			Rectangle rcNormalizedRect = rcRect;

			// A negative width makes Right fall left of Left; moving X to Right and negating Width
			// gives the same span. For example X=10, Width=-4 becomes X=6, Width=4.
			if (rcRect.Right < rcRect.Left)
			{
				rcNormalizedRect.X = rcRect.Right;
				rcNormalizedRect.Width = -rcRect.Width;
			}
			if (rcRect.Bottom < rcRect.Top)
			{
				rcNormalizedRect.Y = rcRect.Bottom;
				rcNormalizedRect.Height = -rcRect.Height;
			}
			
			return rcNormalizedRect;
		}
		
		#endregion
		
		#region DarkenColor(Color clrColor, byte uValue)

		/// <summary>
		/// Darken given color.
		/// </summary>
		/// <param name="clrColor">Original color.</param>
		/// <param name="uValue">Darken value.</param>
		/// <returns>Color with darkened RGB values</returns>
		public static Color DarkenColor(Color clrColor, byte uValue)
		{
			// Alpha is kept unchanged; only the colour channels are adjusted, each clamped by the
			// helper rather than wrapping.
			return Color.FromArgb
			  (
			    clrColor.A,
				Tools.SafeSubtract( clrColor.R, uValue ),
				Tools.SafeSubtract( clrColor.G, uValue ),
				Tools.SafeSubtract( clrColor.B, uValue )
			  );
		}
		
		#endregion

		#region LightenColor(Color clrColor, byte uValue)

		/// <summary>
		/// Lighten given color.
		/// </summary>
		/// <param name="clrColor">Original color.</param>
		/// <param name="uValue">Lighten value.</param>
		/// <returns>Color with lightened RGB values</returns>
		public static Color LightenColor(Color clrColor, byte uValue)
		{
			return Color.FromArgb
			  (
			    clrColor.A,
				Tools.SafeAdd( clrColor.R, uValue ),
				Tools.SafeAdd( clrColor.G, uValue ),
				Tools.SafeAdd( clrColor.B, uValue )
			  );
		}
		
		#endregion
		
		#region ArgbToColor(ColorArgb argb)
		
		public static Color ArgbToColor(ColorArgb argb)
		{
			return Color.FromArgb(argb.A, argb.R, argb.G, argb.B);
		}
		
		#endregion

		#region ColorToArgb(Color color)
		
		public static ColorArgb ColorToArgb(Color color)
		{
			return ColorArgb.FromArgb(color.A, color.R, color.G, color.B);
		}

		#endregion

		#region GetForegroundColor(Color clrBackground)

		/// <summary>
		/// Determine correct text color (either black 
		/// or white) according given background color.
		/// </summary>
		public static Color GetForegroundColor(Color clrBackground)
		{
			// Intensity below the midpoint of the byte range counts as dark and gets white text;
			// this threshold matches IsLightColor, so the two always agree.
			if (ColorToArgb(clrBackground).GetIntensityByte() < 128) return Color.White;
			return Color.Black;
		}

		#endregion

		#region ShiftColor(Color clrColor)
		
		/// <summary>
		/// Lighten color if it is black, 
		/// darken in other case.
		/// </summary>
		public static Color ShiftColor(Color clrColor)
		{
			// Black is compared by ARGB value because Color equality also compares names, so a
			// named Black and FromArgb(255,0,0,0) would differ. Black cannot be darkened further,
			// so it is lightened instead.
			if ( clrColor.ToArgb() == Color.Black.ToArgb() ) return ControlPaint.Light(clrColor);
			else return DarkenColor(clrColor, 10);
		}
		
		#endregion
		
		#region IsLightColor(Color clrColor)

		/// <summary>
		/// Determine if given color is light.
		/// </summary>
		/// <returns>True if given color is light.</returns>
		public static bool IsLightColor(Color clrColor)
		{
			return ColorToArgb(clrColor).GetIntensityByte() >= 128;
		}

		#endregion

		#region GetRombus(Rectangle rcRect)

		/// <summary>
		/// Get a rombus geometry of a given rect.
		/// </summary>
		/// <remarks>Returned GraphicsPath is created upon call.</remarks>
		public static GraphicsPath GetRombus(Rectangle rcRect)
		{
			GraphicsPath oPath = new GraphicsPath();

			// The diamond's vertices are the midpoints of the rectangle's edges. Right is reduced
			// by one so the right vertex lies inside the rectangle, and integer division rounds
			// odd sizes down.
			oPath.AddLine(rcRect.Left, rcRect.Top + rcRect.Height / 2, rcRect.Left + rcRect.Width / 2, rcRect.Bottom);
			oPath.AddLine(rcRect.Left + rcRect.Width / 2, rcRect.Bottom, rcRect.Right - 1, rcRect.Top + rcRect.Height / 2);
			oPath.AddLine(rcRect.Right - 1, rcRect.Top + rcRect.Height / 2, rcRect.Left + rcRect.Width / 2, rcRect.Top);

			// Closing the figure adds the fourth edge from the top vertex back to the left vertex.
			oPath.CloseFigure();

			return oPath;
		}

		#endregion

		#region RegisterIdle(Control cControl, EventHandler oHandler)
		
		/// <summary>
		/// Delegate used for invoking internal RegisterIdle method.
		/// </summary>
		private delegate void RegisterIdleHandler(Control cControl, EventHandler oHandler);
		
		/// <summary>
		/// Register Application.Idle event in a manner safe for other threads that GUI.
		/// </summary>
		/// <param name="cControl">Control to determine proper thread.</param>
		/// <param name="oHandler">Application.Idle event handler.</param>
		public static void RegisterIdle(Control cControl, EventHandler oHandler)
		{
			// When called off the UI thread, the handler is queued and subscribed later on the
			// control's thread, so it may not yet be attached when this method returns. The
			// control's handle must exist for BeginInvoke to succeed.
			if (cControl.InvokeRequired) cControl.BeginInvoke(new RegisterIdleHandler(RegisterIdle), new object[] { cControl, oHandler });
			else Application.Idle += oHandler;
		}

		#endregion
		
		#region InvokeInvalidate(Control cControl, bool bInvalidateChildren)
		
		/// <summary>
		/// Delegate used for invoking internal InvokeInvalidate method.
		/// </summary>
		private delegate void InvalidateHandler(Control cControl, bool bInvalidateChildren);
		
		/// <summary>
		/// Cross-thread invalidates control.
		/// </summary>
		/// <param name="cControl">Control to invalidate.</param>
		/// <param name="bInvalidateChildren">True to invalidate children too.</param>
		public static void InvokeInvalidate(Control cControl, bool bInvalidateChildren)
		{
			// BeginInvoke returns at once; the repaint is queued on the control's thread rather
			// than run synchronously, so callers cannot rely on it having happened on return.
			if (cControl.InvokeRequired) cControl.BeginInvoke(new InvalidateHandler(InvokeInvalidate), new object[] { cControl, bInvalidateChildren });
			else cControl.Invalidate(bInvalidateChildren);
		}

		#endregion
	}
}
