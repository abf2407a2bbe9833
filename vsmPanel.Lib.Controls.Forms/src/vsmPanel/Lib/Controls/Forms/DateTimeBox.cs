using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Controls.Forms.Drawing;


namespace vsmPanel.Lib.Controls.Forms
{
	/// <summary>
	/// A time picker on top and a date picker below it; Format decides which ones show.
	/// </summary>
	public class DateTimeBox : UserControl
	{
		#region Construction
		public DateTimeBox()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			DoubleBuffered = true;
			InitializeComponent();
		}

		/// <summary>
		/// TimeSpan shares the Time bit, so tests of (Format &amp; Time) are also true for
		/// TimeSpan. Tests for plain Time must use equality.
		/// </summary>
		[Flags]
		public enum EFormat
		{
			None = 0,
			Time = 1,
			Date = 2,
			DateAndTime = Time | Date,
			TimeSpan = Time | 4
		}

		EFormat m_eFormat = EFormat.DateAndTime;
		#endregion

		#region Properties
		public DateTime DateTimeValue
		{
			get { return Tools.CombineDateAndTime(dateTimePickerDate.Value, dateTimePickerTime.Value); }
			set
			{
				try
				{
					// Time is set first. If only the date picker rejects the value, the two
					// pickers hold different dates until the next set.
					dateTimePickerTime.Value = value;
					dateTimePickerDate.Value = value;
				}
				catch
				{
					// Need to catch this because the specified datetime might be outside MinDate/MaxDate
					// The user would not see a change but this is alright because we cannot help it
				}
			}
		}

		public DateTime DateTimeMax
		{
			get { return dateTimePickerTime.MaxDate; }
			set
			{
				try
				{
					// The getter reports the time picker's limit. If only the date picker rejects
					// the value, the two pickers keep different limits.
					dateTimePickerTime.MaxDate = value;
					dateTimePickerDate.MaxDate = value;
				}
				catch
				{
					// Need to catch this because the specified datetime might be less than MinDate
					// The user would not see a change but this is alright because we cannot help it
				}
			}
		}

		public DateTime DateTimeMin
		{
			get { return dateTimePickerTime.MinDate; }
			set
			{
				try
				{
					// Same order as DateTimeMax: the time picker takes the limit first.
					dateTimePickerTime.MinDate = value;
					dateTimePickerDate.MinDate = value;
				}
				catch
				{
					// Need to catch this because the specified datetime might be greater than MaxDate
					// The user would not see a change but this is alright because we cannot help it
				}
			}
		}

		public TimeSpan TimeSpanValue
		{
			get 
			{
				return Tools.TimeToTimeSpan(dateTimePickerTime.Value);
			}
			set
			{
				// Today's date plus the span. A span of 24 hours or more moves the date, so 26
				// hours becomes tomorrow at 02:00.
				dateTimePickerTime.Value = DateTime.Today + value;
			}
		}


		const string TimeFormat24h = "HH:mm:ss";

		string _timeFormat;
		public string TimeFormat
		{
			get { return _timeFormat; }
			set
			{
				// Stored even in TimeSpan mode, where the picker keeps the fixed 24-hour format. A
				// later change of Format applies the stored value.
				_timeFormat = value;
				if (Format != EFormat.TimeSpan)
				{
					if (value.IsVisible())
					{
						dateTimePickerTime.CustomFormat = _timeFormat;
						dateTimePickerTime.Format = DateTimePickerFormat.Custom;
					}
					else
						dateTimePickerTime.Format = DateTimePickerFormat.Time;
				}
			}
		}


		string _dateFormat;
		public string DateFormat
		{
			get { return _dateFormat; }
			set
			{
				_dateFormat = value;
				// A format that is not visible falls back to the short date format.
				if (value.IsVisible())
				{
					dateTimePickerDate.CustomFormat = _dateFormat;
					dateTimePickerDate.Format = DateTimePickerFormat.Custom;
				}
				else
					dateTimePickerDate.Format = DateTimePickerFormat.Short;
			}
		}

		[DefaultValue(typeof(EFormat), "DateAndTime")]
		public EFormat Format
		{
			get { return m_eFormat; }
			set
			{
				m_eFormat = value;
				// Layout for each format is applied only here. OnEnabledChanged shows or hides
				// the pickers that Format uses.
				if (Enabled)
				{
					switch (value)
					{
						case EFormat.Time:
							dateTimePickerDate.Visible = false;
							dateTimePickerTime.Visible = true;
							// The hidden date picker is parked on the time picker's position.
							dateTimePickerDate.Location = dateTimePickerTime.Location;
							if (TimeFormat.IsVisible())
							{
								dateTimePickerTime.CustomFormat = _timeFormat;
								dateTimePickerTime.Format = DateTimePickerFormat.Custom;
							}
							else
								dateTimePickerTime.Format = DateTimePickerFormat.Time;
							break;
						case EFormat.Date:
							dateTimePickerDate.Visible = true;
							dateTimePickerTime.Visible = false;
							// The date picker sits one pixel below the time picker.
							dateTimePickerDate.Location = new Point(dateTimePickerTime.Left, dateTimePickerTime.Bottom + 1);
							if (TimeFormat.IsVisible())
							{
								dateTimePickerTime.CustomFormat = _timeFormat;
								dateTimePickerTime.Format = DateTimePickerFormat.Custom;
							}
							else
								dateTimePickerTime.Format = DateTimePickerFormat.Time;
							break;
						case EFormat.DateAndTime:
							dateTimePickerDate.Visible = true;
							dateTimePickerTime.Visible = true;
							dateTimePickerDate.Location = new Point(dateTimePickerTime.Left, dateTimePickerTime.Bottom + 1);
							if (TimeFormat.IsVisible())
							{
								dateTimePickerTime.CustomFormat = _timeFormat;
								dateTimePickerTime.Format = DateTimePickerFormat.Custom;
							}
							else
								dateTimePickerTime.Format = DateTimePickerFormat.Time;
							break;
						case EFormat.TimeSpan: // Special case
							dateTimePickerDate.Visible = false;
							dateTimePickerTime.Visible = true;
							dateTimePickerDate.Location = dateTimePickerTime.Location;
							// A fixed 24-hour format is used here. TimeFormat has no effect in
							// this mode.
							dateTimePickerTime.Format = DateTimePickerFormat.Custom;
							dateTimePickerTime.CustomFormat = TimeFormat24h;
							break;
						default:
							dateTimePickerDate.Visible =
							dateTimePickerTime.Visible = false;
							if (TimeFormat.IsVisible())
							{
								dateTimePickerTime.CustomFormat = _timeFormat;
								dateTimePickerTime.Format = DateTimePickerFormat.Custom;
							}
							else
								dateTimePickerTime.Format = DateTimePickerFormat.Time;
							break;
					}
				}
				else
				{
					dateTimePickerDate.Visible =
					dateTimePickerTime.Visible = false;
				}
			}
		}
		#endregion

		#region Events
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			// Make the DateTimePicker take the full  width of this control
			var rc = ClientRectangle;
			// Only the widths change; positions and heights keep the layout chosen by Format.
			dateTimePickerTime.Width = rc.Width;
			dateTimePickerDate.Width = rc.Width;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);

			// Hide time and date pickers while disabled; OnPaint draws their values instead
			dateTimePickerDate.Visible = Enabled && (Format & EFormat.Date) != 0;
			dateTimePickerTime.Visible = Enabled && (Format & EFormat.Time) != 0;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Paint my own proxy background
			if (Enabled == false)
			{
				var gph = e.Graphics;
				// Translucent white fills the union of both pickers' bounds, which stay valid
				// while the pickers are hidden.
				var clrBack = Color.FromArgb(100, Color.White);
				var rcTime = dateTimePickerTime.Bounds;
				var rcDate = dateTimePickerDate.Bounds;
				var rc = Rectangle.Union(rcDate, rcTime);

				using (Brush brushBack = new SolidBrush(clrBack))
				using (Brush brushText = new SolidBrush(SystemColors.GrayText))
				using (StringFormat format = new StringFormat(StringFormat.GenericDefault))
				{
					gph.FillRectangle(brushBack, rc);

					format.Alignment = StringAlignment.Center;

					// This is true for Time, DateAndTime and TimeSpan, because TimeSpan includes
					// the Time bit.
					if ((Format & EFormat.Time) != 0)
					{
						string sText;
						if (Format == EFormat.TimeSpan)
							sText = dateTimePickerTime.Value.ToString(TimeFormat24h);
						else
							sText = dateTimePickerTime.Value.ToLongTimeString();
						var font = Fonts.FindFittingFont(gph, sText, rcTime.Size);
						// Draw Time
						gph.DrawString(sText, font, brushText, rcTime, format);
					}
					if ((Format & EFormat.Date) != 0)
					{
						// After date validation the time picker holds the combined value, so its
						// date part is the one shown.
						string sText = dateTimePickerTime.Value.ToShortDateString();
						var font = Fonts.FindFittingFont(gph, sText, rcTime.Size);
						// Date
						gph.DrawString(sText, font, brushText, rcDate, format);
					}
				}
			}
		}
		#endregion

		#region Updating
		/// <summary>
		/// The whole time picker value is copied, so the time picker's date part replaces the date
		/// picker's date.
		/// </summary>
		private void dateTimePickerTime_Validated(object sender, EventArgs e)
		{
			try
			{
				// Synchronize dates
				dateTimePickerDate.Value = dateTimePickerTime.Value;
			}
			catch
			{
				// This could happen if the date is <Date.MinDate
				// Again, this is not a biggie, we catch this because 
				// we know when and how this happens
			}
		}

		private void dateTimePickerDate_Validated(object sender, EventArgs e)
		{
			try
			{
				// Combine into date/time
				dateTimePickerTime.Value = Tools.CombineDateAndTime(dateTimePickerDate.Value, dateTimePickerTime.Value);
			}
			catch
			{
				// This could happen if the date is <Date.MinDate
				// Again, this is not a biggie, we catch this because 
				// we know when and how this happens
			}
		}
		#endregion

		#region Disposing
		private System.ComponentModel.Container components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		private DateTimePicker dateTimePickerDate;
		private DateTimePicker dateTimePickerTime;

		private void InitializeComponent()
		{
            this.dateTimePickerDate = new DateTimePicker();
            this.dateTimePickerTime = new DateTimePicker();
            this.SuspendLayout();
            // 
            // dateTimePickerDate
            // 
            this.dateTimePickerDate.Anchor = AnchorStyles.Top | AnchorStyles.Left
                        | AnchorStyles.Right;
            this.dateTimePickerDate.Format = DateTimePickerFormat.Short;
            this.dateTimePickerDate.Location = new Point(0, 21);
            this.dateTimePickerDate.Name = "dateTimePickerDate";
            this.dateTimePickerDate.Size = new Size(87, 20);
            this.dateTimePickerDate.TabIndex = 1;
            this.dateTimePickerDate.Validated += new System.EventHandler(this.dateTimePickerDate_Validated);
            // 
            // dateTimePickerTime
            // 
            this.dateTimePickerTime.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left
                        | AnchorStyles.Right;
            this.dateTimePickerTime.Format = DateTimePickerFormat.Time;
            this.dateTimePickerTime.Location = new Point(0, 0);
            this.dateTimePickerTime.Name = "dateTimePickerTime";
            this.dateTimePickerTime.ShowUpDown = true;
            this.dateTimePickerTime.Size = new Size(87, 20);
            this.dateTimePickerTime.TabIndex = 0;
            this.dateTimePickerTime.Validated += new System.EventHandler(this.dateTimePickerTime_Validated);
            // 
            // DateTimeBox
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dateTimePickerTime);
            this.Controls.Add(this.dateTimePickerDate);
            this.Name = "DateTimeBox";
            this.Size = new Size(87, 41);
            this.ResumeLayout(false);
		}
        #endregion
    }
}
