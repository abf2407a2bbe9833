using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using vsmPanel.Lib.Controls.Forms.Drawing;
using vsmPanel.Lib.Controls.Forms.Properties;


namespace vsmPanel.Lib.Controls.Forms
{
	/// <summary>
	/// Grid of days 1 to 31, with one bit per day in a ulong: bit 0 is day 1. The strip left of the
	/// grid holds an image; a click near its top-left corner clears the selection.
	/// </summary>
	public class DaysOfTheMonthPicker : Control
	{
		#region Member
		public const int	MAX_Days = 31;
		/// <summary>
		/// The low 31 bits set, one per day up to MAX_Days.
		/// </summary>
		public const ulong	SelectAll = 0x7fffffff;

		/// <summary>
		/// Horizontal strip left of the grid for the reset image, so the first column starts at x =
		/// 11.
		/// </summary>
		public static readonly Size ControlOffset = new Size(11, 0);

		private System.ComponentModel.IContainer components;

		Color	m_clrDays	= SystemColors.Info;
		ulong	m_fDays		= 0;
		int		m_nDaysPerRow = 10;

		/// <summary>
		/// Zero-based index of the cell under the mouse, or -1 after the mouse leaves.
		/// </summary>
		int		m_nHilighted = -1;
		#endregion

		#region Construction
		public DaysOfTheMonthPicker()
		{
			InternalConstruct();
		}

		public DaysOfTheMonthPicker(System.ComponentModel.IContainer container)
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

			DoubleBuffered = true;

			InitializeComponent();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the number of rows needed to display all days of the month
		/// </summary>
		public int RowCount
		{
			// Ceiling division. With 10 days per row, (31 + 9) / 10 = 4 rows, and the last row
			// holds one day.
			get { return (MAX_Days + m_nDaysPerRow - 1) / m_nDaysPerRow; }
		}

		/// <summary>
		/// Gets/Sets the color of the days
		/// </summary>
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
		/// Check whether a single day is selected
		/// </summary>
		/// <param name="nDay">The zero-based nDay of the month to check for</param>
		/// <returns>true if the nDay is selected, false otherwise</returns>
		public bool IsDaySelected(int nDay)
		{
			// nDay is zero-based, so day 1 is bit 0.
			return (m_fDays & ((ulong)1 << nDay)) != 0;
		}

		/// <summary>
		/// Check/Uncheck a given day or multiple days
		/// </summary>
		/// <param name="bSelect">Whether to select the days or not</param>
		/// <param name="aDays">
		/// One or multiple indices of days to select/deselect.
		/// This value is a zero-based nDay of the month.
		/// </param>
		public void SelectDay(bool bSelect, params int[] aDays)
		{
			// A duplicate index sets or clears the same bit again. There is one repaint after all
			// changes.
			foreach (int nDay in aDays)
			{
				// Check or uncheck the day
				if (bSelect)
					m_fDays |= ((ulong)1 << nDay);
				else
					m_fDays &= ~((ulong)1 << nDay);
			}

			Invalidate(false);
		}

		/// <summary>
		/// Gets or sets the bit-field of selected days
		/// </summary>
		public ulong SelectedDays
		{
			get { return m_fDays; }
			set
			{
				m_fDays = value;
				Invalidate(false);
			}
		}

		/// <summary>
		/// Gets or sets the amount of day indices to display per row
		/// </summary>
		public int DaysPerRow
		{
			get { return m_nDaysPerRow; }
			set
			{
				// Must be positive, because RowCount and DaySize divide by it.
				m_nDaysPerRow = value;
				Invalidate(false);
			}
		}

		/// <summary>
		/// Gets the size of a single day entry
		/// </summary>
		Size DaySize
		{
			get
			{
				Rectangle rc = ClientRectangle;
				// The minus 1 keeps the right and bottom border lines inside the client area.
				// Example: width 300 gives (300 - 11 - 1) / 10 = 28 pixels per day.
				return new Size(
					(rc.Width  - ControlOffset.Width  - 1) / DaysPerRow, 
					(rc.Height - ControlOffset.Height - 1) / RowCount);
			}
		}
		#endregion

		#region Helpers
		int GetDayFromPoint(Point ptPoint)
		{
			Size size = DaySize;
			int nCol = (ptPoint.X - ControlOffset.Width)  / size.Width;
			// The result has no bounds check; callers test the range. Example: with 28x20 cells,
			// 10 per row and an offset of 11, point (70, 45) gives column 2, row 2, index 22 (day
			// 23).
			return (ptPoint.Y - ControlOffset.Height) / size.Height * DaysPerRow + nCol;
		}
		#endregion

		#region Events
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics gph = e.Graphics;
			bool bEnabled = Enabled;
			Rectangle rcClient = ClientRectangle;
			Brush brushBack = new SolidBrush(bEnabled ? m_clrDays : Color.Transparent);
			Brush brushText = new SolidBrush(bEnabled ? ForeColor : SystemColors.GrayText);
			Pen penText = new Pen(bEnabled ? ForeColor : SystemColors.GrayText);

			Brush brushHighlight = new SolidBrush(bEnabled ? SystemColors.Highlight : SystemColors.Control);
			Brush brushHighlightText = new SolidBrush(bEnabled ? SystemColors.HighlightText : SystemColors.GrayText);
			Pen penHighlight = new Pen(SystemColors.HotTrack);

			Size sizeDay = DaySize;
			Rectangle rcDay = new Rectangle(new Point(ControlOffset.Width, ControlOffset.Height), sizeDay);

			// Swap ForeColor and Transparency for the BackColor if SelectedDays==0
			if (SelectedDays == 0)
			{
				// With nothing selected, every day is drawn in the highlight colours.
				Tools.Swap(ref brushHighlight, ref brushBack);
				Tools.Swap(ref brushHighlightText, ref brushText);
			}

			// Align to the center of the box
			StringFormat sf = new StringFormat(StringFormat.GenericDefault);
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			Font fnt;

			#region Find the best font to use for all days
			// Find the best font size for all numbers
			Font fntCandidate = Fonts.All[Fonts.All.Count - 1];

			for (int nDay=1; nDay <= MAX_Days; nDay++)
			{
				fnt = Fonts.FindFittingFont(gph, nDay.ToString(), sizeDay);

				// If the font is smaller, take it as it better fits our needs
				if (Fonts.All.IndexOf(fnt) < Fonts.All.IndexOf(fntCandidate))
					fntCandidate = fnt;	// this will definitly fit into the space around
			}
			#endregion


			// The reset image goes in the offset strip at the origin.
			gph.DrawImage(Resources.Image_SelectAll, 0, 0);

			// Draw all days
			for (int nDay=1; nDay <= MAX_Days; nDay++)
			{
				if (IsDaySelected(nDay - 1))
				{
					// Fill the days rect
					gph.FillRectangle(brushHighlight, rcDay);
					// Write the nDay into the fill-rect
					gph.DrawString(nDay.ToString(), fntCandidate, brushHighlightText, rcDay, sf);
				}
				else
				{
					// Fill the days rect
					gph.FillRectangle(brushBack, rcDay);
					// Write the nDay into the fill-rect
					gph.DrawString(nDay.ToString(), fntCandidate, brushText, rcDay, sf);
				}

				// Draw a rectangle around each day
				gph.DrawRectangle(penText, rcDay);

				// Hilight currently hilighted day
				if (nDay == m_nHilighted + 1)
				{
					var rcInner = rcDay;
					rcInner.Inflate(-1, -1);
					gph.DrawRectangle(penHighlight, rcInner);
				}
            
				// Add the top-left offset of the selection-region if needed
				if ((nDay % DaysPerRow) == 0)
				{
					// After every DaysPerRow days, drawing wraps to the next row at the offset.
					rcDay.X = ControlOffset.Width;
					rcDay.Y += rcDay.Height;
				}
				else
					rcDay.X += rcDay.Width;
			}

			sf.Dispose();
			penHighlight.Dispose();
			brushHighlightText.Dispose();
			brushHighlight.Dispose();

			penText.Dispose();
			brushText.Dispose();
			brushBack.Dispose();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			if (e.Button == MouseButtons.Left)
			{
				// The reset area is the square at the origin. ControlOffset.Width bounds both
				// axes, giving 11x11.
				if (e.X >= 0 && e.Y >= 0 && e.X <= ControlOffset.Width && e.Y <= ControlOffset.Width)
				{
					// Reset selection
					m_fDays = 0;
					Invalidate(false);
					return;
				}

				int nDay = GetDayFromPoint(e.Location);

				// Check for valid bounds
				if (nDay >= 0 && nDay < MAX_Days)
				{
					// Invert selection status and refresh
					SelectDay(!IsDaySelected(nDay), nDay);
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// The control repaints on every move. An out-of-range index matches no cell, so no
			// frame is drawn.
			m_nHilighted = GetDayFromPoint(e.Location);
			Invalidate(false);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			m_nHilighted = -1;
			Invalidate(false);
		}
		#endregion

		#region Disposing
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion     
	}
}
