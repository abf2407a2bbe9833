using System.Collections.Generic;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Services;
using vsmPanel.Transport;

namespace vsmPanel.Core
{
	/// <summary>
	/// Reads the express frames the servers send: the panel's own containers into the panel's DOM,
	/// the shared data into the kernel-wide holders, each by the id of its top-level container. The
	/// holders report their changes, and the objects read raise Refresh, once the whole frame is
	/// read. Not thread-safe: the kernel calls it on the UI thread only.
	/// </summary>
	public sealed class ExpressRouter
	{
		/// <summary>
		/// Collects the objects read from one frame, so that their Refresh is raised once, after the
		/// whole frame has been read.
		/// </summary>
		sealed class RefreshableCollector : IRefreshableCollector
		{
			readonly List<IRefreshable> _refreshables = new List<IRefreshable>();

			public void AddRefreshable( IRefreshable refreshable )
			{
				_refreshables.Add( refreshable );
			}

			public void RaiseRefresh()
			{
				foreach ( var refreshable in _refreshables.Distinct() )
					refreshable.RaiseRefresh();
				_refreshables.Clear();
			}
		}

		readonly SignalHolder _signals;
		readonly ViewHolder _views;
		readonly AlarmHolder _alarms;
		readonly ReportingHolder _reports;
		readonly GadgetHolder _gadgets;
		readonly StorageHolder _storage;
		readonly LayerInfoPoolHandleHolder _pools;
		readonly Schedule _schedule;
		readonly TimerHolder _timers;
		readonly LabelCategoryHolder _labels;
		readonly NotificationHolder _notifications;

		public ExpressRouter( SignalHolder signals, ViewHolder views, AlarmHolder alarms, ReportingHolder reports, GadgetHolder gadgets, StorageHolder storage,
			LayerInfoPoolHandleHolder pools, Schedule schedule, TimerHolder timers, LabelCategoryHolder labels, NotificationHolder notifications )
		{
			_signals = signals;
			_views = views;
			_alarms = alarms;
			_reports = reports;
			_gadgets = gadgets;
			_storage = storage;
			_pools = pools;
			_schedule = schedule;
			_timers = timers;
			_labels = labels;
			_notifications = notifications;
		}

		/// <summary>
		/// Reads one frame. <paramref name="panel"/> is the panel the frame was sent to; null when no
		/// panel has its identifier, and then the panel's containers are skipped.
		/// </summary>
		public void ReadFrame( Panel panel, ExpressNode frame )
		{
			var collector = new RefreshableCollector();
			var context = new DomReadingContext( _gadgets, _storage, collector );
			var visualLinks = panel?.VisualLinks;

			_signals.BeginUpdate();
			_views.BeginUpdate();
			_alarms.BeginUpdate();
			_reports.BeginUpdate();
			_gadgets.BeginUpdate();
			_storage.BeginUpdate();
			visualLinks?.BeginUpdate();
			try
			{
				foreach ( var node in frame )
					ReadTopLevelNode( panel, node, context, collector );
			}
			finally
			{
				_signals.EndUpdate();
				_views.EndUpdate();
				_alarms.EndUpdate();
				_reports.EndUpdate();
				_gadgets.EndUpdate();
				_storage.EndUpdate();
				visualLinks?.EndUpdate();
				collector.RaiseRefresh();
			}
		}

		void ReadTopLevelNode( Panel panel, ExpressNode node, DomReadingContext context, RefreshableCollector collector )
		{
			switch ( node.Id )
			{
				case EExpress.eeExpress_Panel:
					panel?.ReadExpress( node, context );
					break;
				case EExpress.SIGNAL:
					_signals.ReadSignal( node, collector );
					break;
				case EExpress.eeExpress_View:
					_views.ReadView( node, collector );
					break;
				case EExpress.ALARM:
				case EExpress.ALARM_STACK:
					_alarms.ReadAlarm( node, collector );
					break;
				case EExpress.eeExpress_ReportingEntry:
					_reports.ReadReport( node, collector );
					break;
				case EExpress.ecSite_Gadget:
					_gadgets.ReadGadget( node, collector );
					break;
				case EExpress.wdLayPool:
					_pools.ReadPool( node, collector );
					break;
				case EExpress.SET_STORAGE_DISC_TREE:
				case EExpress.SET_STORAGE_ROOT:
				case EExpress.SET_STORAGE_FOLDER_TREE:
					_storage.ReadStorageObject( node, collector, null );
					break;
				case EExpress.eeExpress_SchedulingData:
					_schedule.ReadExpress( node, collector );
					break;
				case EExpress.eeExpress_Timers:
					_timers.ReadExpress( node, collector );
					break;
				case EExpress.eeExpress_Labels:
					_labels.ReadExpress( node, collector );
					break;
				case EExpress.eeExpress_NotificationDelete:
					// The notification keeps every rsn it ever read, so only those this node added go.
					var known = _notifications.Delete.ObjectRsns.Count();
					_notifications.Delete.ReadExpress( node, collector );
					RemoveDeleted( _notifications.Delete.ObjectRsns.Skip( known ).ToArray() );
					break;
				case EExpress.moxaNotiMiP:
				case EExpress.moxaNotiMiV:
					panel?.VisualLinks.ReadVisualLink( node, collector );
					break;
				case EExpress.eeExpress_Recording:
					panel?.RecordingState.ReadExpress( node, collector );
					break;
				case EExpress.eeExpress_Actions:
					panel?.RecordedActions.ReadExpress( node, collector );
					break;
				case EExpress.eeExpress_Commands:
					panel?.Commands.ReadExpress( node, collector );
					break;
				default:
					Log.Write( "Express data {0} not handled", node.Id );
					break;
			}
		}

		/// <summary>
		/// Removes the objects the server deleted from every holder that can remove entries (the
		/// view, gadget, pool, timer and label holders cannot).
		/// </summary>
		void RemoveDeleted( ulong[] rsns )
		{
			_signals.RemoveLocal( rsns );
			_alarms.RemoveLocal( rsns );
			_reports.RemoveLocal( rsns );
			_storage.RemoveLocal( rsns );
			_schedule.RemoveLocal( rsns );
		}
	}
}
