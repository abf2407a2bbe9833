/*
 * Edits one ScheduledOccurrence through this control's inputs and the embedded
 * ScheduleEventDesigner. Assigning Occurrence stores the object and copies its values into the
 * controls. Repeat-mode radios, the final-begin checkbox and the Set-to menu write to the
 * occurrence immediately. Max repeats, interval, day and month masks and a checked final time are
 * copied back only when the owner calls CommitData, and ValidateData can be called before that.
 * The horizontal display scale read in the constructor widens the designer and moves the Set-to
 * link.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.WindowsForms
{
    public partial class OccurrenceEditor : UserControl
    {
        /// <summary>
        /// Held by reference, so every change made here is a change to the caller's object.
        /// </summary>
        private ScheduledOccurrence _occurence;
        private bool _automationMode;
        /// <summary>
        /// X position of the Set-to link when the event has no preroll; it equals the position set
        /// in InitializeComponent.
        /// </summary>
        const int _setNowButtonX_Begin = 210;
        const int _setNowButtonX_Preroll = 8;
        /// <summary>
        /// Horizontal device scale of the WPF main window, for example 1.5 at 150 percent, used to
        /// stretch X positions and widths.
        /// </summary>
        private double _scale;

        public OccurrenceEditor()
        {
            InitializeComponent();

            dateTimePickerFinalDate.Format = DateTimePickerFormat.Custom;
            dateTimePickerFinalDate.CustomFormat = UserSettings.Instance.DateFormat;
            dateTimePickerFinalTime.Format = DateTimePickerFormat.Custom;
            dateTimePickerFinalTime.CustomFormat = UserSettings.Instance.TimeFormat;

            // M11 is the X scale factor of the device transform, so this needs a WPF Application
            // whose MainWindow is already shown.
            _scale = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice.M11;

            // Enlarge schedule event designer to match the current screen resolution
            var szOrig = scheduleEventDesigner1.Size;
            // Only the width is scaled; with a width of 684 and a scale of 1.25 the designer
            // becomes 855 pixels wide and keeps its height.
            scheduleEventDesigner1.Size =
                new System.Drawing.Size((int)Math.Round(szOrig.Width * _scale), szOrig.Height);
        }

        public ScheduledOccurrence Occurrence
        {
            get
            {
                return _occurence;
            }
            set
            {
                _occurence = value;
                // Setting null skips the value copy, but UpdateControls still moves the Set-to
                // link.
                UpdateControls();
            }
        }

        public bool AutomationMode
        {
            get
            {
                return _automationMode;
            }
            set
            {
                _automationMode = value;

                // Hides every top-level control except the designer and the Set-to link, and shows
                // them again when the mode is turned off.
                foreach (Control c in this.Controls)
                {
                    if (c != scheduleEventDesigner1 && c != linkLabelStartNow)
                    {
                        c.Visible = !value;
                    }
                }

                scheduleEventDesigner1.EnableRolls = !value;
            }
        }

        public EndAction ReleaseAction
        {
            get
            {
                return this.scheduleEventDesigner1.ReleaseAction;
            }
            set
            {
                this.scheduleEventDesigner1.ReleaseAction = value;
            }
        }

        public EndAction EndAction
        {
            get
            {
                return this.scheduleEventDesigner1.EndAction;
            }
            set
            {
                this.scheduleEventDesigner1.EndAction = value;
            }
        }

        #region Event Handlers

        void UpdateControls()
        {
            if (_occurence != null)
            {
                scheduleEventDesigner1.Occurrence = _occurence;

                // NumericUpDown throws if MaxRepeats is outside its Minimum and Maximum range.
                numericUpDownMaxRepeats.Value = _occurence.MaxRepeats;

                // DateTime.MinValue means the occurrence has no final begin time.
                if (_occurence.FinalTime == DateTime.MinValue)
                {
                    checkBoxFinalBegin.Checked = false;
                    dateTimePickerFinalDate.Enabled = false;
                    dateTimePickerFinalTime.Enabled = false;
                }
                else
                {
                    checkBoxFinalBegin.Checked = true;
                    dateTimePickerFinalDate.Enabled = true;
                    dateTimePickerFinalTime.Enabled = true;
                    // Both pickers get the full value; CommitData later takes the date from one
                    // and the time from the other.
                    dateTimePickerFinalDate.Value = _occurence.FinalTime;
                    dateTimePickerFinalTime.Value = _occurence.FinalTime;
                }

                UpdateRepeatModeControls();

                dateTimePickerInterval.Value = WinFormsTools.TimeSpanToTime(_occurence.Interval);

                daysOfTheWeekPickerInterval.SelectedDaysLong = _occurence.DayOfWeekMask;
                daysOfTheMonthPickerInterval.SelectedDays = _occurence.DayOfMonthMask;
                monthPickerInterval.SelectedMonths = (uint)_occurence.MonthMask;

                AdjustSetNowLocation();
            }

            // Adjust set now button according to screen scaling
            var p = linkLabelStartNow.Location;
            // Each call multiplies the current X by _scale; with a scale of 1.5, an X of 210
            // becomes 315.
            linkLabelStartNow.Location = new Point(
                (int)Math.Round((p.X * _scale)), p.Y);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Hack for custom date-time controls
            if (_occurence != null)
            {
                // UpdateControls runs a second time here once the control has loaded, after the
                // setter may already have filled it.
                UpdateControls();
            }
        }

        void UpdateRepeatModeControls()
        {
            // Weekly is offered only when the occurrence is already Weekly; otherwise the Daily
            // radio stands for both.
            bool showWeekly = true;

            switch (_occurence.RepeatMode)
            {
                case RepeatMode.Once:
                    // Checking a radio raises its CheckedChanged handler, which writes the same
                    // mode back and calls this method again; the second pass stops because the
                    // radio is already checked.
                    radioButtonOnce.Checked = true;
                    break;

                case RepeatMode.TimeInterval:
                    radioButtonTimeInterval.Checked = true;
                    break;

                case RepeatMode.Daily:
                    radioButtonDaily.Checked = true;
                    break;

                case RepeatMode.Weekly:
                    radioButtonWeekly.Checked = true;
                    showWeekly = false;
                    break;

                case RepeatMode.Calendar:
                    //  Not supported in GUI
                    break;
            }

            if (showWeekly)
            {
                radioButtonWeekly.Visible = false;
                radioButtonDaily.Text = Resources.DailyWeekly;
            }

            radioButtonCalendar.Visible = false;

            var isRepeat = _occurence.RepeatMode != RepeatMode.Once;
            // The day and month pickers are enabled for every mode except Once; the interval
            // picker only for TimeInterval.
            daysOfTheMonthPickerInterval.Enabled = isRepeat;
            daysOfTheWeekPickerInterval.Enabled = isRepeat;
            monthPickerInterval.Enabled = isRepeat;
            dateTimePickerInterval.Enabled = _occurence.RepeatMode == RepeatMode.TimeInterval;
        }

        void radioButtonOnce_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the previous radio raises this event as well, so only the newly checked
            // radio updates the mode.
            if (radioButtonOnce.Checked)
            {
                _occurence.RepeatMode = RepeatMode.Once;
                UpdateRepeatModeControls();
            }
        }

        void radioButtonTimeInterval_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonTimeInterval.Checked)
            {
                _occurence.RepeatMode = RepeatMode.TimeInterval;
                UpdateRepeatModeControls();
            }
        }

        void radioButtonDaily_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonDaily.Checked)
            {
                _occurence.RepeatMode = RepeatMode.Daily;
                UpdateRepeatModeControls();
            }
        }

        void radioButtonWeekly_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonWeekly.Checked)
            {
                _occurence.RepeatMode = RepeatMode.Weekly;
                UpdateRepeatModeControls();
            }
        }

        void radioButtonCalendar_CheckedChanged(object sender, EventArgs e)
        {
        }

        void checkBoxFinalBegin_CheckedChanged(object sender, EventArgs e)
        {
            bool enabled = checkBoxFinalBegin.Checked;
            dateTimePickerFinalDate.Enabled = enabled;
            dateTimePickerFinalTime.Enabled = enabled;

            if (!enabled)
            {
                // Unchecking clears the final time at once; checking sets nothing until CommitData
                // reads the pickers.
                _occurence.FinalTime = DateTime.MinValue;
            }
        }

        #endregion

        public void CommitData()
        {
            _occurence.MaxRepeats = (uint)numericUpDownMaxRepeats.Value;
            // Only the time of day is kept, so the interval is always less than 24 hours.
            _occurence.Interval = dateTimePickerInterval.Value.TimeOfDay;

            _occurence.DayOfWeekMask = daysOfTheWeekPickerInterval.SelectedDaysLong;
            _occurence.DayOfMonthMask = daysOfTheMonthPickerInterval.SelectedDays;
            // The month bits are cast from uint to int unchanged.
            _occurence.MonthMask = (int)monthPickerInterval.SelectedMonths;

            if (checkBoxFinalBegin.Checked)
            {
                _occurence.FinalTime = Lib.Tools.CombineDateAndTime(dateTimePickerFinalDate.Value, dateTimePickerFinalTime.Value);
            }
            else
            {
                _occurence.FinalTime = DateTime.MinValue;
            }
        }

        internal bool ValidateData() // For use by owner of OE
        {
            if (radioButtonTimeInterval.Checked)
            {
                // Reads the picker rather than the occurrence, so an uncommitted interval is
                // checked; an interval of 00:10 against a 15-minute duration shows the error and
                // returns false.
                if (dateTimePickerInterval.Value.TimeOfDay < _occurence.Duration)
                {
                    MessageBox.Show(Properties.Resources.IntervalLongerThanDuration, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the menu under the link, left-aligned with it and one pixel lower.
            contextMenuStripSetTo.Show(linkLabelStartNow.Parent, linkLabelStartNow.Left, linkLabelStartNow.Bottom + 1);
        }

        private void nowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Change begin & end to times later than current time
            var item = sender as ToolStripItem;
            if (item != null)
            {
                // Each menu item's Tag holds its minute offset as a string; an item whose Tag is
                // missing or not a number does nothing.
                var tagStr = item.Tag as string;
                int minutes;
                if (tagStr != null && int.TryParse(tagStr, out minutes))
                {
                    var offset = new TimeSpan(0, minutes, 0);
                    var oldDurLen = _occurence.Duration;

                    if (_occurence.Event == null || _occurence.Event.Preroll == TimeSpan.Zero)
                    {
                        // Begin becomes now plus the offset plus any event preroll, passed through
                        // RoundTimeToNextMinute; at 10:03:20 with offset 5 and a 30 s preroll the
                        // value passed in is 10:08:50.
                        _occurence.Begin = Lib.Tools.RoundTimeToNextMinute(Base.Time.Instance.Now + offset);
                    }
                    else
                    {
                        var se = _occurence.Event;
                        _occurence.Begin = Lib.Tools.RoundTimeToNextMinute(Base.Time.Instance.Now + offset + se.Preroll);
                    }

                    // The earlier duration is kept, so a 30-minute occurrence ends 30 minutes
                    // after the new Begin; reassigning the designer's Occurrence redraws it.
                    _occurence.End = _occurence.Begin + oldDurLen;
                    scheduleEventDesigner1.Occurrence = _occurence;
                }
            }
        }

        private void AdjustSetNowLocation()
        {
            if (_occurence != null && _occurence.Event != null)
            {
                // Point(int) takes X from the low 16 bits and Y from the high 16 bits, so 210 or 8
                // gives Y = 0.
                linkLabelStartNow.Location = new Point(_occurence.Event.Preroll == TimeSpan.Zero ? _setNowButtonX_Begin : _setNowButtonX_Preroll);
            }
        }

        private void scheduleEventDesigner1_PrerollChanged(object sender, EventArgs e)
        {
            AdjustSetNowLocation();
        }

        private void scheduleEventDesigner1_Reflected(object sender, EventArgs e)
        {
            if (_occurence != null && _occurence.Event != null)
            {
                // Total length is duration plus preroll plus postroll; 00:30:00 + 00:01:00 +
                // 00:02:00 shows 00:33:00.
                labelTotalLength.Text = Resources.EventLength + (_occurence.Duration + _occurence.Event.Preroll + _occurence.Event.Postroll).ToString();
            }
        }
    }
}
