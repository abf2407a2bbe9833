using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using vsmPanel.Lib.Controls.Forms.Drawing;
using vsmPanel.Lib.Controls.Forms.Properties;

namespace vsmPanel.Lib.Controls.Forms
{
	/// <summary>
	/// Grid of the twelve months, one bit per month in a uint: bit 0 is January. As in
	/// DaysOfTheMonthPicker, the strip left of the grid holds the reset image, a click on it clears
	/// the selection, and with nothing selected every month is drawn highlighted.
	/// </summary>
	public class MonthPicker : Control
	{
		#region Member
		public const int MAX_Months = 12;

		Color	m_clrMonths = SystemColors.Info;
		uint	m_fMonths;
		int		m_nRowCount = 1;

		/// <summary>
		/// Zero-based month under the mouse, or -1.
		/// </summary>
		int		m_nHilighted = -1;
		#endregion

		#region Construction
		public MonthPicker()
		{
			InternalConstruct();
		}

		public MonthPicker(IContainer container)
		{
			container.Add(this);
			InternalConstruct();
		}

		private void InternalConstruct()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint,			true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer,			true);
			SetStyle(ControlStyles.SupportsTransparentBackColor,	true);
			SetStyle(ControlStyles.UserPaint,						true);
			SetStyle(ControlStyles.ResizeRedraw,					true);
		}
		#endregion

		#region Properties
		public Color MonthColor
		{
			get { return m_clrMonths; }
			set
			{
				m_clrMonths = value;
				Invalidate(false);
			}
		}

		/// <summary>
		/// Number of rows the twelve months are spread over; must be positive.
		/// </summary>
		public int RowCount
		{
			get { return m_nRowCount; }
			set
			{
				m_nRowCount = value;
				Invalidate(false);
			}
		}

		/// <summary>
		/// Bit-field of the selected months, January in bit 0.
		/// </summary>
		public uint SelectedMonths
		{
			get { return m_fMonths; }
			set
			{
				m_fMonths = value;
				Invalidate(false);
			}
		}

		int MonthsPerRow
		{
			get { return (MAX_Months + m_nRowCount - 1) / m_nRowCount; }
		}

		Size MonthSize
		{
			get
			{
				Rectangle rc = ClientRectangle;
				return new Size(
					(rc.Width  - DaysOfTheMonthPicker.ControlOffset.Width  - 1) / MonthsPerRow,
					(rc.Height - DaysOfTheMonthPicker.ControlOffset.Height - 1) / m_nRowCount);
			}
		}
		#endregion

		#region Helpers
		Rectangle GetMonthRect(int nMonth)
		{
			Size size = MonthSize;
			return new Rectangle(
				DaysOfTheMonthPicker.ControlOffset.Width  + nMonth % MonthsPerRow * size.Width,
				DaysOfTheMonthPicker.ControlOffset.Height + nMonth / MonthsPerRow * size.Height,
				size.Width, size.Height);
		}

		/// <summary>
		/// Zero-based month at the point, or -1 outside the grid.
		/// </summary>
		int GetMonthFromPoint(Point ptPoint)
		{
			for (int nMonth = 0; nMonth < MAX_Months; nMonth++)
			{
				if (GetMonthRect(nMonth).Contains(ptPoint))
					return nMonth;
			}
			return -1;
		}
		#endregion

		#region Events
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics gph = e.Graphics;
			bool bEnabled = Enabled;
			string[] asNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames;

			// One font for all months: the smallest of the fonts that fit each name.
			Font fnt = Fonts.All[Fonts.All.Count - 1];
			for (int nMonth = 0; nMonth < MAX_Months; nMonth++)
			{
				Font fntMonth = Fonts.FindFittingFont(gph, asNames[nMonth], MonthSize);
				if (Fonts.All.IndexOf(fntMonth) < Fonts.All.IndexOf(fnt))
					fnt = fntMonth;
			}

			gph.DrawImage(Resources.Image_SelectAll, 0, 0);

			using (Brush brushBack = new SolidBrush(bEnabled ? m_clrMonths : Color.Transparent))
			using (Brush brushText = new SolidBrush(bEnabled ? ForeColor : SystemColors.GrayText))
			using (Pen penText = new Pen(bEnabled ? ForeColor : SystemColors.GrayText))
			using (Brush brushHighlight = new SolidBrush(bEnabled ? SystemColors.Highlight : SystemColors.Control))
			using (Brush brushHighlightText = new SolidBrush(bEnabled ? SystemColors.HighlightText : SystemColors.GrayText))
			using (Pen penHighlight = new Pen(SystemColors.HotTrack))
			using (StringFormat sf = new StringFormat(StringFormat.GenericDefault))
			{
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;

				for (int nMonth = 0; nMonth < MAX_Months; nMonth++)
				{
					Rectangle rcMonth = GetMonthRect(nMonth);
					// An empty selection allows every month, so all are drawn as selected.
					bool bSelected = m_fMonths == 0 || (m_fMonths & (1u << nMonth)) != 0;

					gph.FillRectangle(bSelected ? brushHighlight : brushBack, rcMonth);
					gph.DrawString(asNames[nMonth], fnt, bSelected ? brushHighlightText : brushText, rcMonth, sf);
					gph.DrawRectangle(penText, rcMonth);

					if (nMonth == m_nHilighted)
					{
						rcMonth.Inflate(-1, -1);
						gph.DrawRectangle(penHighlight, rcMonth);
					}
				}
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			if (e.Button == MouseButtons.Left)
			{
				// The reset area is the square at the origin, as in DaysOfTheMonthPicker.
				int nReset = DaysOfTheMonthPicker.ControlOffset.Width;
				if (e.X >= 0 && e.Y >= 0 && e.X <= nReset && e.Y <= nReset)
				{
					SelectedMonths = 0;
					return;
				}

				int nMonth = GetMonthFromPoint(e.Location);
				if (nMonth >= 0)
					SelectedMonths = m_fMonths ^ (1u << nMonth);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			m_nHilighted = GetMonthFromPoint(e.Location);
			Invalidate(false);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			m_nHilighted = -1;
			Invalidate(false);
		}
		#endregion
	}
}
