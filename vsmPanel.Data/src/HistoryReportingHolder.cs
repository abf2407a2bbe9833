namespace vsmPanel.Data
{
	using System;
	using System.Collections.Generic;


	/// <summary>
	/// Represents the historical reports (reports where all alarms are acknowledged)
	/// </summary>
	public sealed class HistoryReportingHolder : ReportingHolderBase
	{
		/// <summary>
		/// Determines whether [is history report] [the specified report] and the specified time.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="now">The now.</param>
		/// <returns>
		///   <c>true</c> if [is history report] [the specified report] and the specified time; otherwise, <c>false</c>.
		/// </returns>
		public bool IsHistoryReport(ReportingEntry report, DateTime now)
		{
			// Don't move reports with infinite durration into history, because that will never happen.
			if (!report.IsInfinite)
			{
				// Without alarms there is no acknowledge requirement to look up, so the report's
				// own flag decides.
				if (Alarms == null)
				{
					return report.IsAcknowledged; // We are not connceted to any RT Server.
				}

				var alarm = Alarms[report.Trigger];

				// Only an alarm that requires acknowledgement keeps an unacknowledged report
				// active. An unknown trigger or an alarm that needs no acknowledgement moves it to
				// history.
				if (alarm != null && alarm.IsAcknowledgeRequired && !report.IsAcknowledged)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		public void SetDateEnquired(DateTime date)
		{
			// Only the calendar date is stored, so any time of day marks the whole day.
			_enquiredDates.Add(date.Date);
		}

		public bool IsDateEnquired(DateTime date) => _enquiredDates.Contains(date.Date);

		readonly HashSet<DateTime> _enquiredDates = new();
	}
}
