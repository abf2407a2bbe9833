namespace vsmPanel.Data
{
	using System.Collections.Generic;
	using System.Linq;
	using Lanrotor.Common.Validation;
	using vsmPanel.Lib.Collections;
	using vsmPanel.Transport;


	/// <summary>
	/// Represents a base holder of reporting entries
	/// </summary>
	public class ReportingHolderBase : ObservableEntryHolder<ReportingEntry>
	{
		/// <summary>
		/// Lazily built list of all reports, newest Begin first; null means it must be rebuilt on
		/// the next enumeration.
		/// </summary>
		List<ReportingEntry> _sortedReportsCache;
		/// <summary>
		/// New and refreshed reports are collected between BeginUpdate and EndUpdate, then raised
		/// as one update and reset to null.
		/// </summary>
		List<ReportingEntry> _newEntries;
		List<ReportingEntry> _refreshedEntries;

		/// <summary>
		/// Gets or sets the alarms
		/// </summary>
		internal virtual AlarmHolder Alarms { get; set; }

		/// <summary>
		/// Gets the unsorted reports.
		/// It has a better performance than the sorted MutableReports.
		/// </summary>
		protected IEnumerable<ReportingEntry> UnsortedReports => _reports.Values;

		/// <summary>
		/// Keyed by RSN. The indexer below is read as returning null for an unknown RSN, which is
		/// why RemoveLocal checks the value instead of the key.
		/// </summary>
		IDictionary<ulong, ReportingEntry> _reports = new ReferenceHash<ulong, ReportingEntry>(16384);

		/// <summary>
		/// Reads the report
		/// </summary>
		/// <param name="report">The report</param>
		protected internal virtual void ReadReport(ReportingEntry report)
		{
			// A known RSN only counts as refreshed; an unknown one is stored and counted as new.
			if (_reports.ContainsKey(report.Rsn))
			{
				UpdateReport(report);
			}
			else
			{
				AddReport(report);
			}
		}

		/// <summary>
		/// Custom method for adding new reports from RT server and handling simple change procedure.
		/// </summary>
		/// <param name="report">The report</param>
		protected internal void AddReport(ReportingEntry report)
		{
			if (_newEntries == null)
			{
				_newEntries = new List<ReportingEntry>();
			}

			// Storing the report invalidates the sorted cache, so the next enumeration includes
			// it.
			_reports[report.Rsn] = report;
			_newEntries.Add(report);

			_sortedReportsCache = null;
		}

		/// <summary>
		/// Only records the entry for the EndUpdate notification. The stored instance is not
		/// replaced, so callers update the stored object in place before calling this.
		/// </summary>
		protected internal void UpdateReport(ReportingEntry report)
		{
			if (_refreshedEntries == null)
			{
				_refreshedEntries = new List<ReportingEntry>();
			}
			_refreshedEntries.Add(report);
		}

		#region IEntryHolder<Report, ulong> Members

		/// <summary>
		/// Gets the number of entries in the holder.
		/// </summary>
		/// <value>The number of entries in the holder.</value>
		public override int EntryCount => _reports.Count;

		/// <summary>
		/// Gets the <see cref="ReportingEntry"/> with the specified RSN.
		/// </summary>
		/// <param name="rsn">The RSN.</param>
		/// <returns>The Report</returns>
		public override ReportingEntry this[ulong rsn] => _reports[rsn];

		/// <summary>
		/// Clears the local holder, independent of the kind of holder. 
		/// This is used for lists without a subscription.
		/// </summary>
		public override void Clear()
		{
			_reports.Clear();
			_sortedReportsCache = null;
		}

		/// <summary>
		/// Removes the entries local.
		/// </summary>
		/// <param name="rsns">The object RSNs.</param>
		public override void RemoveLocal(IEnumerable<ulong> rsns)
		{
			Contract.ArgumentNotNull(rsns, nameof(rsns));

			var removedEntries = new List<ReportingEntry>();

			foreach (ulong rsn in rsns)
			{
				// Unknown RSNs are skipped, so duplicate or stale RSNs in the input are tolerated.
				var rep = _reports[rsn];

				if (rep != null)
				{
					// The cached list is trimmed in place rather than dropped, so the sort order
					// stays valid without a rebuild.
					_sortedReportsCache?.Remove(rep);
					_reports.Remove(rsn);

					removedEntries.Add(rep);
				}
			}

			// Listeners get one event with only the removed entries, and none when nothing
			// matched.
			if (removedEntries.Any())
			{
				OnEntriesUpdate(new EntriesUpdateEventArgs<ReportingEntry>(null, null, removedEntries));
			}
		}

		/// <summary>
		/// Signals the end of the update for a subscription
		/// </summary>
		public override void EndUpdate()
		{
			// No event is raised for an empty batch. The lists are reset whether or not an event
			// was raised.
			if (_newEntries is not null && _newEntries.Any() ||
				_refreshedEntries is not null && _refreshedEntries.Any())
			{
				OnEntriesUpdate(new EntriesUpdateEventArgs<ReportingEntry>(_newEntries, _refreshedEntries, null));
			}

			_newEntries = null;
			_refreshedEntries = null;
		}

		#endregion

		#region IEnumerable<Report> Members

		public override IEnumerator<ReportingEntry> GetEnumerator()
		{
			if (_sortedReportsCache == null)
			{
				// Sorted by Begin descending, so enumeration yields the newest report first.
				_sortedReportsCache = _reports.Values.OrderByDescending(report => report.Begin).ToList();
			}

			return _sortedReportsCache.GetEnumerator();
		}

		#endregion
	}
}
