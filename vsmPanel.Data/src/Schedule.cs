/*
 * Holds schedule data: events by RSN, pending events keyed by creation id, channels by RSN and
 * series by string id. Event and Channel containers from the server feed ReadEvent and
 * ReadChannel; reading an event detaches it from every channel and re-attaches it to the channels
 * it lists, creating a channel for any unknown RSN. The query methods scan either one channel's
 * events or all events to find the next or previous occurrence, the occurrences in a range, or a
 * gap of a minimum length. Removing an event raises EventRemoved.
 */
namespace vsmPanel.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Lanrotor.Common.Validation;
	using vsmPanel.Lib;
	using vsmPanel.Lib.Collections;
	using vsmPanel.Lib.Extensions;
	using vsmPanel.Transport;


	public sealed class Schedule : DataObject
	{
		public readonly WeakEvent<EventRemovedArgs> EventRemovedWeakEvent = new();

		public Schedule()
		{
			Events = new ReferenceHash<ulong, ScheduledEvent>(128);
			NewEvents = new ReferenceHash<ulong, ScheduledEvent>();
			Channels = new ReferenceHash<ulong, SchedulingChannel>(16);
			EventSeries = new ReferenceHash<string, ScheduledSeries>();
		}

		/// <summary>
		/// Handlers are stored in EventRemovedWeakEvent, which RemoveLocalEvent raises.
		/// </summary>
		public event EventHandler<EventRemovedArgs> EventRemoved
		{
			add => EventRemovedWeakEvent.Add(value);
			remove => EventRemovedWeakEvent.Remove(value);
		}

		public IDictionary<ulong, ScheduledEvent> Events { get; }

		public IDictionary<ulong, ScheduledEvent> NewEvents { get; }

		public IDictionary<ulong, SchedulingChannel> Channels { get; }

		public IDictionary<string, ScheduledSeries> EventSeries { get; }

		/// <summary>
		/// EventSeries is not cleared here.
		/// </summary>
		public void Clear()
		{
			Channels.Clear();
			Events.Clear();
			NewEvents.Clear();
		}

		/// <summary>
		/// Removes the specified objects.
		/// </summary>
		/// <param name="objectRsns">The object RSNs.</param>
		public void RemoveLocal(IEnumerable<ulong> objectRsns)
		{
			// Each RSN is tried both as an event and as a channel; only channel removals are
			// counted, so removing events alone does not call OnRefresh.
			int removed = 0;

			foreach (ulong rsn in objectRsns)
			{
				RemoveLocalEvent(rsn);

				if (RemoveLocalChannel(rsn))
				{
					removed++;
				}
			}

			if (removed > 0)
			{
				// We have to refresh at least the channel lists.
				OnRefresh();
			}
		}

		public ScheduledEvent FindEvent(ulong identifier)
		{
			// When Events yields null for the identifier, the lookup falls back to NewEvents.
			return Events[identifier] ?? NewEvents[identifier];
		}

		public ScheduledSeries FindOrCreateSeries(string seriesId)
		{
			ScheduledSeries series;
			// A null id never matches an existing key, so each call with null creates and
			// registers a new series.
			if (seriesId == null || !EventSeries.ContainsKey(seriesId))
			{
				series = new ScheduledSeries(seriesId);
				EventSeries.Add(series.Id, series);
			}
			else
			{
				series = EventSeries[seriesId];
			}

			return series;
		}

		/// <summary>
		/// Gets the closest date after (or at) the specified date
		/// </summary>
		/// <param name="time">The date and time</param>
		public DateTime GetNextEventOccurrence(DateTime time, SchedulingChannel channel, out ScheduledEvent scheduledEvent)
		{
			// DateTime.MinValue marks "nothing found" and is returned when no event occurs at or
			// after time.
			var occurrence = DateTime.MinValue;
			var list = (channel != null
						? channel.Events
						: Events.Values);

			scheduledEvent = null;

			foreach (var scheduledEventInList in list)
			{
				var curDate = scheduledEventInList.GetNextOccurrenceBegin(time);

				// It might not find one if the duration does not end in the future.
				if (curDate != null && curDate >= time)
				{
					// Keeps the earliest candidate: with time 10:00 and events giving 11:00 and
					// then 10:30, the result is 10:30 with the second event.
					if (curDate < occurrence || occurrence == DateTime.MinValue)
					{
						occurrence = (DateTime)curDate;
						scheduledEvent = scheduledEventInList;
					}
				}
			}

			return occurrence;
		}

		/// <summary>
		/// Collects the occurrences between the specified times.
		/// </summary>
		/// <typeparam name="TNode">The type of the node.</typeparam>
		/// <param name="time">The time.</param>
		/// <param name="max">The max.</param>
		/// <param name="nodeSelector">The node selector.</param>
		/// <param name="channel">The channel.</param>
		/// <param name="comparison">The comparison.</param>
		public List<TNode> CollectOccurrences<TNode>(DateTime time, DateTime max,
			Func<ScheduledEvent.Node, TNode> nodeSelector, SchedulingChannel channel = null, Comparison<TNode> comparison = null) where TNode : ScheduledEvent.Node
		{
			Contract.IsTrue<ArgumentException>(max >= time, () => new ArgumentException($"{nameof(max)} must be equal to or larger than {nameof(time)}!"));

			var nodes = new List<TNode>();

			var list = channel != null ? channel.Events : Events.Values;

			foreach (var scheduledEvent in list)
			{
				var lastOccurrenceNode = scheduledEvent.OccurrencesBefore(time).FirstOrDefault();

				if (lastOccurrenceNode != null && lastOccurrenceNode.ModifiedPostrollEnd > time)
				{
					nodes.Add(nodeSelector(lastOccurrenceNode));
				}

				var otherOccurrences = scheduledEvent.OccurrencesAfter(time).TakeWhile(node => node.Begin < max).Select(nodeSelector);
				nodes.AddRange(otherOccurrences);
			}

			if (comparison == null)
			{
				nodes.Sort();
			}
			else
			{
				nodes.Sort(comparison);
			}

			return nodes;
		}

		/// <summary>
		/// Gets the previous occurrence, the occurrence that ended the last one.
		/// This is required to display running recordings.
		/// </summary>
		/// <param name="time">The date.</param>
		/// <returns>The last occurrence.</returns>
		public DateTime GetPreviousEventOccurrence(DateTime time, SchedulingChannel channel, out ScheduledEvent scheduledEvent)
		{
			// Keeps the latest previous begin across all events; stays MinValue if no event has
			// one.
			DateTime lastTime = DateTime.MinValue;
			var list = (channel != null
						? channel.Events
						: Events.Values);

			scheduledEvent = null;

			foreach (var scheduledEventInList in list)
			{
				DateTime? prevTime = scheduledEventInList.GetPreviousOccurrenceBegin(time);

				if (prevTime != null && prevTime > lastTime)
				{
					lastTime = (DateTime)prevTime;
					scheduledEvent = scheduledEventInList;
				}
			}

			return lastTime;
		}

		/// <summary>
		/// Searches for a over a week the next period with a minimum gap length between two occurrences.
		/// </summary>
		/// <param name="time">The startdate when the search starts.</param>
		public bool GetNextOccurrenceGap(DateTime time, SchedulingChannel channel, TimeSpan minGap, out DateTime trailingOccurrenceBegin, out ScheduledEvent scheduledEvent)
		{
			var list = (channel != null ? channel.Events : Events.Values);
			// 168 hours is one week, the length of the search window.
			var oneWeek = TimeSpan.FromHours(168);
			var windowStart = time.AddTicks(1);
			var windowEnd = time.Add(oneWeek);

			// Each pass jumps windowStart to the next occurrence; the one-tick step after a pass
			// makes the next search start strictly after the candidate just rejected.
			for (windowStart = time.AddTicks(1); windowStart < windowEnd; windowStart = windowStart.AddTicks(1))
			{
				windowStart = GetNextEventOccurrence(windowStart, channel, out var curEvent);
				bool canUse = true;

				// MinValue means no event occurs after windowStart, so no later candidate exists.
				if (windowStart == DateTime.MinValue)
				{
					// We got the last event and found nothing.
					break;
				}

				foreach (var scheduledEventInList in list)
				{
					DateTime previousBegin = windowStart, previousEnd;
					bool hasOther;

					// Rejects the candidate when an event's previous occurrence started before it
					// and ended less than minGap earlier: with minGap 5 minutes, an end at 10:00
					// and a candidate at 10:03 leaves 3 minutes, so the search moves on.
					if (scheduledEventInList.GetPreviousOccurrence(windowStart.AddTicks(-1), out previousBegin, out previousEnd, out hasOther))
					{
						if (!hasOther && previousBegin < windowStart)
						{
							if ((windowStart - previousEnd) < minGap)
							{
								// Failed
								canUse = false;
								break;
							}
						}
					}
				}

				if (canUse)
				{
					// Both out values are set only here on success; the fall-through below sets
					// MinValue and null.
					trailingOccurrenceBegin = windowStart;
					scheduledEvent = curEvent;

					// Found a "gap"
					return true;
				}
			}

			scheduledEvent = null;
			trailingOccurrenceBegin = DateTime.MinValue;
			return false;
		}

		public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}

		protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
		{
			// Only Event and Channel containers are handled here; every other node goes to the
			// base reader.
			switch (node.Id)
			{
				case EExpress.Event:
					ReadEvent(node, collector);
					break;

				case EExpress.Channel:
					ReadChannel(node, collector);
					break;

				default:
					return base.ReadExpressContainer(node, collector);
			}

			return true;
		}

		private void ReadEvent(ExpressNode node, IRefreshableCollector collector)
		{
			ulong rsn = node.Rsn;

			// Detaching the event from all channels first means a channel no longer listed by the
			// event loses it.
			foreach (SchedulingChannel channel in Channels.Values)
			{
				channel.RemoveLocalEvent(rsn);
			}

			ScheduledEvent evt = Events[rsn];
			if (evt == null)
			{
				evt = new ScheduledEvent(this);
				Events[rsn] = evt;
			}

			evt.ReadExpress(node, collector);
			// Drops the pending entry under the event's creation id, so FindEvent resolves it
			// through Events afterwards.
			NewEvents.Remove(evt.CreationId);

			if (evt.SeriesIdentifier.IsVisible())
			{
				FindOrCreateSeries(evt.SeriesIdentifier).Add(evt);
			}

			foreach (ulong channelRsn in evt.ChannelRsns)
			{
				SchedulingChannel channel = Channels[channelRsn];
				if (channel == null)
				{
					// A channel is created from its RSN alone when the event names it before the
					// channel node has been read.
					channel = new SchedulingChannel(this, channelRsn);
					Channels[channelRsn] = channel;
				}

				channel.AddEvent(evt);
			}
		}

		private void ReadChannel(ExpressNode node, IRefreshableCollector collector)
		{
			ulong rsn = node.Rsn;
			SchedulingChannel channel = Channels[rsn];
			if (channel == null)
			{
				// A channel created here gets its RSN from its own node through ReadExpress.
				channel = new SchedulingChannel(this);
				Channels[rsn] = channel;
			}

			channel.ReadExpress(node, collector);
		}

		private bool RemoveLocalEvent(ulong rsn)
		{
			// Removes the event from Events, its series and every channel it lists, then raises
			// EventRemoved with the removed event.
			ScheduledEvent evt = Events[rsn];
			if (evt != null)
			{
				Events.Remove(rsn);
				if (evt.SeriesIdentifier.IsVisible())
				{
					if (EventSeries.Keys.Contains(evt.SeriesIdentifier))
					{
						EventSeries[evt.SeriesIdentifier].Remove(evt);
					}
				}

				foreach (ulong channelRsn in evt.ChannelRsns)
				{
					Channels[channelRsn]?.RemoveLocalEvent(rsn);
				}

				EventRemovedWeakEvent?.Raise(this, new EventRemovedArgs(evt));
				return true;
			}

			return false;
		}

		private bool RemoveLocalChannel(ulong rsn)
		{
			// Only the channel entry is removed; events keep the channel's RSN in their
			// ChannelRsns.
			return Channels.Remove(rsn);
		}


		public class EventRemovedArgs : EventArgs
		{
			public EventRemovedArgs(ScheduledEvent scheduledEvent)
			{
				Event = scheduledEvent;
			}

			public ScheduledEvent Event { get; }
		}
	}

}
