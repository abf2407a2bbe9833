using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using vsmPanel.Lib.Controls.Forms.Drawing;

namespace vsmPanel.Lib.Controls.Forms
{
	/// <summary>
	/// Button for touch screens, showing an image and/or a text. With UseDesign it draws a shaded
	/// face in BackColor that turns inward while pressed; without, only the background (which may
	/// be transparent) is drawn and the content shifts while pressed. StretchImage scales the image
	/// to the face instead of centring it at its own size.
	/// </summary>
	public class TouchButton : Control
	{
		#region Member
		Image	m_oImage;
		bool	m_bUseDesign;
		bool	m_bStretchImage;
		bool	m_bPressed;
		#endregion

		#region Construction
		public TouchButton()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint,			true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer,			true);
			SetStyle(ControlStyles.SupportsTransparentBackColor,	true);
			SetStyle(ControlStyles.UserPaint,						true);
			SetStyle(ControlStyles.ResizeRedraw,					true);
		}
		#endregion

		#region Properties
		[DefaultValue(null)]
		public Image Image
		{
			get { return m_oImage; }
			set
			{
				m_oImage = value;
				Invalidate();
			}
		}

		[DefaultValue(false)]
		public bool UseDesign
		{
			get { return m_bUseDesign; }
			set
			{
				m_bUseDesign = value;
				Invalidate();
			}
		}

		[DefaultValue(false)]
		public bool StretchImage
		{
			get { return m_bStretchImage; }
			set
			{
				m_bStretchImage = value;
				Invalidate();
			}
		}
		#endregion

		#region Events
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics gph = e.Graphics;
			Rectangle rcContent = ClientRectangle;

			if (m_bUseDesign)
			{
				// A transparent BackColor has no shade of its own, so the face takes the control colour.
				Color clrFace = BackColor.A == 0 ? SystemColors.Control : BackColor;
				Color clrLight = UiTools.LightenColor(clrFace, 40);
				Color clrDark = UiTools.DarkenColor(clrFace, 40);
				Rectangle rcFace = new Rectangle(0, 0, Width - 1, Height - 1);

				if (rcFace.Width > 0 && rcFace.Height > 0)
				{
					using (Brush brushFace = new LinearGradientBrush(rcFace, m_bPressed ? clrDark : clrLight, m_bPressed ? clrLight : clrDark, LinearGradientMode.Vertical))
					using (Pen penBorder = new Pen(UiTools.DarkenColor(clrFace, 90)))
					{
						gph.FillRectangle(brushFace, rcFace);
						gph.DrawRectangle(penBorder, rcFace);
					}
				}
				rcContent.Inflate(-3, -3);
			}
			else
				rcContent.Inflate(-1, -1);

			if (m_bPressed)
				rcContent.Offset(1, 1);

			if (m_oImage != null)
			{
				if (m_bStretchImage)
					gph.DrawImage(m_oImage, rcContent);
				else
					gph.DrawImage(m_oImage,
						rcContent.Left + (rcContent.Width - m_oImage.Width) / 2,
						rcContent.Top + (rcContent.Height - m_oImage.Height) / 2,
						m_oImage.Width, m_oImage.Height);
			}

			TextRenderer.DrawText(gph, Text, Font, rcContent, Enabled ? ForeColor : SystemColors.GrayText,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				m_bPressed = true;
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			m_bPressed = false;
			Invalidate();
		}
		#endregion
	}
}
