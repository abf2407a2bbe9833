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
	/// Weekdays of the up to six calendar weeks of a month, Monday first. Week w (0 for the week
	/// holding the 1st) takes 8 bits of a ulong with the weekday as offset (Sunday 0), so Monday of
	/// the second week is bit 9; this is the layout ScheduledOccurrence.DayOfWeekMask reads. A
	/// header row names the weekdays, and a click on it sets or clears that weekday in every week.
	/// As in DaysOfTheMonthPicker, the strip left of the grid holds the reset image, and with nothing
	/// selected every cell is drawn highlighted.
	/// </summary>
	public class DaysOfTheWeekPicker : Control
	{
		#region Member
		const int Columns = 7;
		const int Weeks = 6;

		Color	m_clrDays = SystemColors.Info;
		ulong	m_fDays;

		/// <summary>
		/// Cell under the mouse (row * 7 + column, row 0 the header), or -1.
		/// </summary>
		int		m_nHilighted = -1;
		#endregion

		#region Construction
		public DaysOfTheWeekPicker()
		{
			InternalConstruct();
		}

		public DaysOfTheWeekPicker(IContainer container)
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
		public Color DayColor
		{
			get { return m_clrDays; }
			set
			{
				m_clrDays = value;
				Invalidate(false);
			}
		}

		/// <summary>
		/// Bit-field of the selected weekdays, 8 bits per week.
		/// </summary>
		public ulong SelectedDaysLong
		{
			get { return m_fDays; }
			set
			{
				m_fDays = value;
				Invalidate(false);
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Bits of the cell; for the header row, the bits of its weekday in every week.
		/// </summary>
		static ulong GetCellMask(int nCell)
		{
			int nDayOfWeek = (nCell % Columns + 1) % 7;
			if (nCell >= Columns)
				return 1UL << (8 * (nCell / Columns - 1) + nDayOfWeek);

			ulong fMask = 0;
			for (int nWeek = 0; nWeek < Weeks; nWeek++)
				fMask |= 1UL << (8 * nWeek + nDayOfWeek);
			return fMask;
		}

		Rectangle GetCellRect(int nCell)
		{
			Rectangle rc = ClientRectangle;
			Size size = new Size(
				(rc.Width  - DaysOfTheMonthPicker.ControlOffset.Width  - 1) / Columns,
				(rc.Height - DaysOfTheMonthPicker.ControlOffset.Height - 1) / (Weeks + 1));
			return new Rectangle(
				DaysOfTheMonthPicker.ControlOffset.Width  + nCell % Columns * size.Width,
				DaysOfTheMonthPicker.ControlOffset.Height + nCell / Columns * size.Height,
				size.Width, size.Height);
		}

		int GetCellFromPoint(Point ptPoint)
		{
			for (int nCell = 0; nCell < Columns * (Weeks + 1); nCell++)
			{
				if (GetCellRect(nCell).Contains(ptPoint))
					return nCell;
			}
			return -1;
		}

		string GetCellText(int nCell)
		{
			if (nCell >= Columns)
				return (nCell / Columns).ToString();
			return CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[(nCell + 1) % 7];
		}
		#endregion

		#region Events
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics gph = e.Graphics;
			bool bEnabled = Enabled;
			int nCells = Columns * (Weeks + 1);

			// One font for all cells: the smallest of the fonts that fit each text.
			Font fnt = Fonts.All[Fonts.All.Count - 1];
			for (int nCell = 0; nCell < nCells; nCell++)
			{
				Font fntCell = Fonts.FindFittingFont(gph, GetCellText(nCell), GetCellRect(nCell).Size);
				if (Fonts.All.IndexOf(fntCell) < Fonts.All.IndexOf(fnt))
					fnt = fntCell;
			}

			gph.DrawImage(Resources.Image_SelectAll, 0, 0);

			using (Brush brushBack = new SolidBrush(bEnabled ? m_clrDays : Color.Transparent))
			using (Brush brushText = new SolidBrush(bEnabled ? ForeColor : SystemColors.GrayText))
			using (Pen penText = new Pen(bEnabled ? ForeColor : SystemColors.GrayText))
			using (Brush brushHighlight = new SolidBrush(bEnabled ? SystemColors.Highlight : SystemColors.Control))
			using (Brush brushHighlightText = new SolidBrush(bEnabled ? SystemColors.HighlightText : SystemColors.GrayText))
			using (Pen penHighlight = new Pen(SystemColors.HotTrack))
			using (StringFormat sf = new StringFormat(StringFormat.GenericDefault))
			{
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;

				for (int nCell = 0; nCell < nCells; nCell++)
				{
					Rectangle rcCell = GetCellRect(nCell);
					ulong fMask = GetCellMask(nCell);
					// A header cell shows as selected when its weekday is selected in every week.
					bool bSelected = m_fDays == 0 || (m_fDays & fMask) == fMask;

					gph.FillRectangle(bSelected ? brushHighlight : brushBack, rcCell);
					gph.DrawString(GetCellText(nCell), fnt, bSelected ? brushHighlightText : brushText, rcCell, sf);
					gph.DrawRectangle(penText, rcCell);

					if (nCell == m_nHilighted)
					{
						rcCell.Inflate(-1, -1);
						gph.DrawRectangle(penHighlight, rcCell);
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
					SelectedDaysLong = 0;
					return;
				}

				int nCell = GetCellFromPoint(e.Location);
				if (nCell >= 0)
				{
					ulong fMask = GetCellMask(nCell);
					// A fully selected weekday or day is cleared, anything else is set.
					SelectedDaysLong = (m_fDays & fMask) == fMask ? m_fDays & ~fMask : m_fDays | fMask;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			m_nHilighted = GetCellFromPoint(e.Location);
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
