/*
 * Keeps the live reports read from the server and moves reports that count as history into the
 * History holder. ReadReport parses a node into a new or existing entry; a new entry that already
 * counts as history goes to History, or is skipped entirely when history deletion was requested.
 * EndUpdate sweeps every live report, moves those that now count as history into History, removes
 * them locally and then closes History's batch. The Alarms setter passes the same alarm holder to
 * History, so both judge acknowledgement alike.
 */
namespace vsmPanel.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Lanrotor.Common.Validation;
	using vsmPanel.Base;
	using vsmPanel.Transport;


	/// <summary>
	/// Represents the reporting holder
	/// </summary>
	public sealed class ReportingHolder : ReportingHolderBase
	{
		readonly bool _deleteHistoricalReports;

		/// <summary>
		/// Gets the historical reports (reports where all alarms are acknowledged)
		/// </summary>
		public HistoryReportingHolder History { get; }

		public long LastReadReportTicks { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportingHolder"/> class.
		/// </summary>
		public ReportingHolder(bool deleteHistoryReports)
		{
			_deleteHistoricalReports = deleteHistoryReports;
			History = new HistoryReportingHolder();
		}

		/// <summary>
		/// Reads the specified report node.
		/// </summary>
		/// <param name="node">The report node.</param>
		/// <param name="collector">The collector.</param>
		public void ReadReport(ExpressNode node, IRefreshableCollector collector)
		{
			ulong rsn = node.Rsn;
			// A null result is treated as a report not yet held.
			ReportingEntry entry = this[rsn];
			var utcNow = Time.Instance.Now;

			// Stamped on every read, whether the report is new or known.
			LastReadReportTicks = Time.TickCount;

			if (entry == null)
			{
				entry = new ReportingEntry();
				entry.ReadExpress(node, collector);

				if (History.IsHistoryReport(entry, utcNow))
				{
					if (!_deleteHistoricalReports)
					{
						History.ReadReport(entry);
					}
				}
				else
				{
					AddReport(entry);
				}
			}
			else
			{
				// Known reports are only queued as refreshed here; whether they now count as
				// history is checked by the sweep in EndUpdate.
				entry.ReadExpress(node, collector);
				UpdateReport(entry);
			}

			ulong targetRsn = entry.Target;
			// A target of 0 means no target, so the index is left untouched.
			if (targetRsn != 0)
			{
				// Index processes by target
				if (entry.IsInProcess)
				{
					// The dictionary acts as a set: only key presence is read, and the value is
					// always true.
					_targetsInProcess[targetRsn] = true;
				}
				else
				{
					_targetsInProcess.Remove(targetRsn);
				}
			}
		}

		public bool IsTargetInProcess(ulong targetRsn)
		{
			return _targetsInProcess.ContainsKey(targetRsn);
		}

		internal override AlarmHolder Alarms
		{
			get => base.Alarms;
			set
			{
				Contract.ArgumentNotNull(value, nameof(Alarms));

				base.Alarms = value;
				History.Alarms = value;
			}
		}

		public override void BeginUpdate()
		{
			base.BeginUpdate();
			History.BeginUpdate();
		}

		public override void EndUpdate()
		{
			base.EndUpdate();

			var now = Time.Instance.Now;
			// ToArray fixes the selection before RemoveLocal changes the collection behind
			// UnsortedReports.
			var historyReports = UnsortedReports.Where(temp => History.IsHistoryReport(temp, now)).ToArray();

			foreach (var report in historyReports)
			{
				History.AddReport(report);
			}

			RemoveLocal(historyReports.Select(temp => temp.Rsn));
			History.EndUpdate();
		}

		readonly IDictionary<ulong, bool> _targetsInProcess = new Dictionary<ulong, bool>();
	}
}
