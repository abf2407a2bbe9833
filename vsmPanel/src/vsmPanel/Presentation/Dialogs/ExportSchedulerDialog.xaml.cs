/*
 * Lets the user pick a begin and end date, or a begin date and a day count. It shows how many
 * scheduled occurrences fall in that range. On export, it asks for a save path whose suggested
 * name joins a base name with the range's dates. The two calendars and the duration box each
 * update the others. The flags _isUpdatingDuration and _isUpdatingEndCalendar record which handler
 * started a change, so the change it causes in the other control is not fed back into it. The
 * chosen path is written back to the SchedulingBox, which also supplies the occurrence count.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using vsmPanel.Presentation.WindowsForms;

namespace vsmPanel.Presentation.Dialogs
{
    public partial class ExportSchedulerDialog : Window
    {
        /// <summary>
        /// Source of the occurrence count and of the export file name, which is read before the
        /// save dialog and written after it.
        /// </summary>
        private SchedulingBox _box;

        /// <summary>
        /// Largest day span allowed, matching the three digits the duration box accepts.
        /// </summary>
        private readonly int _maxDuration = 999;
        /// <summary>
        /// Two-digit day, two-digit month and four-digit year with no separators, used in suggested
        /// file names.
        /// </summary>
        private readonly string _dateFormat = "ddMMyyyy";

        /// <summary>
        /// Set while the duration box's text handler runs, so the end calendar handler it triggers
        /// skips recalculating the duration.
        /// </summary>
        private bool _isUpdatingDuration;
        /// <summary>
        /// Set while the end calendar handler runs, so the text change it causes is ignored and
        /// UpdateDuration moves the begin date instead of the end date.
        /// </summary>
        private bool _isUpdatingEndCalendar;

        public ExportSchedulerDialog(SchedulingBox box)
        {
            _box = box;
            InitializeComponent();
        }

        private void btnExportSchedulerData_Click(object sender, RoutedEventArgs e)
        {
            var output = new SaveFileDialog
            {
                Title = "Export Scheduler Data",
                Filter = "CSV File (*.csv)|*.csv|Excel File (*.xlsx)|*.xlsx",
                AddExtension = true
            };

            var begin = beginCalendar.SelectedDate.Value;
            var end = endCalendar.SelectedDate.Value;

            // True when the range spans exactly one day, which drops the end date from the
            // suggested name.
            bool isOneDay = beginCalendar.SelectedDate.Value.AddDays(1) == endCalendar.SelectedDate.Value;

            // just allowing logical ranges 
            if (begin > end)
            {
                DateTime swap = begin;

                begin = end;
                end = swap;
            }

            // we have to asume the prepend (existing names already exists in filesystem)
            string filePrepend = string.Empty;

            if (_box.HasUserExportFileName)
            {
                // Keeps the leading part of the last chosen file name, taking the last path
                // segment, then the text before the first underscore and before any dot, e.g.
                // dir\Report_x.csv gives Report.
                filePrepend = _box.ExportFileName.Split('\\').Last().Split('_').Select(s => s.Split('.').First()).First();
            }
            else
            {
                // Without a user-chosen name, the stored name is used whole as the base.
                filePrepend = _box.ExportFileName;
            }

            // With base Report, a one-day range suggests Report_<begin>, and a longer one suggests
            // Report_<begin>_-_<end>.
            output.FileName = isOneDay
                ? $"{filePrepend}_{begin.ToString(_dateFormat)}"
                : $"{filePrepend}_{begin.ToString(_dateFormat)}_-_{end.ToString(_dateFormat)}";

            if (output.ShowDialog() == true)
            {
                // The full chosen path is stored, so the next export derives its base name from it
                // through the user-name branch above.
                _box.ExportFileName = output.FileName;

                DialogResult = true;

                Close();
            }
            else
                DialogResult = false;
        }

        private void beginCalendar_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Recomputes the day count from both dates, then the occurrence count and the export
            // button state.
            UpdateDuration();
            UpdateValidations();
        }

        private void endCalendar_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Marks the change as coming from the end calendar, so the duration text set in
            // UpdateDuration is not turned back into a new end date.
            _isUpdatingEndCalendar = true;

            if (!_isUpdatingDuration)
            {
                UpdateDuration();
                UpdateValidations();
            }

            _isUpdatingEndCalendar = false;
        }

        private void txtSelectionDuration_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _isUpdatingDuration = true;

            if (!_isUpdatingEndCalendar)
            {
                int duration;

                // Update only if is a valid duration assigned
                if (int.TryParse(selectionDuration.Text, out duration))
                {
                    // A zero day count is marked invalid and leaves the dates alone.
                    if (duration == 0)
                    {
                        selectionDuration.Background = Brushes.LightPink;
                    }
                    else if (beginCalendar.SelectedDate.HasValue)
                    {
                        // Only moves the end date once a begin date is chosen.
                        endCalendar.SelectedDate = beginCalendar.SelectedDate.Value.Add(TimeSpan.FromDays(duration));
                        UpdateValidations();
                    }
                }
                else
                {
                    // Empty or non-numeric text, such as after deleting every digit, only marks
                    // the box.
                    selectionDuration.Background = Brushes.LightPink;
                }
            }

            _isUpdatingDuration = false;
        }

        private void txtSelectionDuration_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int zero;
            var textbox = sender as System.Windows.Controls.TextBox;

            // Check if is a number
            if (int.TryParse(e.Text, out zero))
            {
                // no allow a zero value in first digit
                if (zero == 0 && textbox.Text.Length == 0)
                {
                    selectionDuration.Background = Brushes.LightPink;

                    e.Handled = true;
                    return;
                }

                // The text is checked before the new digit is inserted, so a digit is accepted
                // only while fewer than three are present, capping input at 999.
                if (textbox.Text.Length < 3)
                {
                    e.Handled = false;
                    return;
                }

                e.Handled = true;
                return;
            }

            // Any input that is not a digit is discarded.
            e.Handled = true;
        }

        private void UpdateDuration()
        {
            if (!endCalendar.SelectedDate.HasValue)
                return;

            if (!beginCalendar.SelectedDate.HasValue)
                return;

            // Whole days between the dates; a begin on the 1st and an end on the 11th give 10.
            var duration = (endCalendar.SelectedDate.Value.Subtract(beginCalendar.SelectedDate.Value)).Days;

            // A zero or negative span is replaced by the duration already typed, and the date the
            // user did not just change is moved to match it; the span is left as it is if the box
            // holds no number.
            if (duration == 0)
            {
                if (!int.TryParse(selectionDuration.Text, out duration))
                    return;

                if (_isUpdatingEndCalendar)
                    beginCalendar.SelectedDate = endCalendar.SelectedDate.Value.Subtract(TimeSpan.FromDays(duration));
                else
                    endCalendar.SelectedDate = beginCalendar.SelectedDate.Value.AddDays(int.Parse(selectionDuration.Text));
            }
            else if (duration < 0)
            {
                if (!int.TryParse(selectionDuration.Text, out duration))
                    return;

                if (_isUpdatingEndCalendar)
                    beginCalendar.SelectedDate = endCalendar.SelectedDate.Value.Subtract(TimeSpan.FromDays(duration));
                else
                    endCalendar.SelectedDate = beginCalendar.SelectedDate.Value.AddDays(duration);

                selectionDuration.Text = duration.ToString();
            }
            else if (duration > _maxDuration)
            {
                // A span over the limit, such as 1200, is cut to 999, and the date the user did
                // not just change is moved to match it.
                duration = _maxDuration;

                if (_isUpdatingEndCalendar)
                    beginCalendar.SelectedDate = endCalendar.SelectedDate.Value.Subtract(TimeSpan.FromDays(duration));
                else
                    endCalendar.SelectedDate = beginCalendar.SelectedDate.Value.AddDays(duration);
            }

            // Writes the final day count back to the box; when this runs from the end calendar,
            // the resulting text change is ignored because of _isUpdatingEndCalendar.
            selectionDuration.Text = duration.ToString();
        }

        private void UpdateValidations()
        {
            if (!endCalendar.SelectedDate.HasValue)
                return;

            if (!beginCalendar.SelectedDate.HasValue)
                return;

            // The end date is exclusive: an end at midnight of the 11th becomes the last tick of
            // the 10th, so a 10-day span covers exactly ten days.
            var endInclusive = endCalendar.SelectedDate.Value.Subtract(TimeSpan.FromDays(1)).ToEndOfDay();

            txtSelectedEvents.Content = _box.NumberOfOcurrances(beginCalendar.SelectedDate, endInclusive);
            // Export is enabled only when at least one occurrence falls in the range.
            exportButton.IsEnabled = int.Parse(txtSelectedEvents.Content.ToString()) > 0;

            // Clears any pink invalid marking once both dates give a counted range.
            selectionDuration.Background = Brushes.White;
        }
    }

    [SuppressMessage("Style", "IDE1006", Justification = "Restoring this shading can cause de build process fails")]
    static class DateTimeExtension
    {
        public static DateTime ToEndOfDay(this DateTime end)
        {
            // For a midnight value, returns the last tick of that same day, one tick before the
            // next midnight.
            return end.AddDays(1).Subtract(TimeSpan.FromTicks(1));
        }

        public static DateTime? ToEndOfDay(this DateTime? end)
        {
            // Same result as the overload above, applied to the held value.
            return end.Value.AddDays(1).Subtract(TimeSpan.FromTicks(1));
        }
    }
}
