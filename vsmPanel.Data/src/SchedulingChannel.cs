using System;
using System.Collections.Generic;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;
using System.Linq;
using vsmPanel.Lib;

namespace vsmPanel.Data
{
    /// <summary>
    /// Defines a scheduling channel.
    /// </summary>
    public sealed class SchedulingChannel : DataObject
    {
        /// <summary>
        /// Events are held by RSN and resolved through the schedule each time they are read.
        /// </summary>
        private readonly List<ulong> _eventRsns = new List<ulong>();

        /// <summary>
        /// Initializes a new instance of <see cref="SchedulingChannel"/>.
        /// </summary>
        /// <param name="schedule">The schedule the channel belongs to.</param>
        internal SchedulingChannel(Schedule schedule)
        {
            Schedule = schedule;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SchedulingChannel"/>.
        /// </summary>
        /// <param name="schedule">The schedule the channel belongs to.</param>
        /// <param name="rsn">The record serial number for the channel.</param>
        internal SchedulingChannel(Schedule schedule, ulong rsn)
            : this(schedule)
        {
            Rsn = rsn;
        }

        /// <summary>
        /// Gets the schedule.
        /// </summary>
        internal Schedule Schedule { get; }

        /// <summary>
        /// Gets a string value representing the longname of the channel.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a string value representing the nickname of the channel.
        /// </summary>
        public string Nick { get; private set; }

        /// <summary>
        /// Gets a string value representing the comment, or description of the channel.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// Gets a <see cref="ColorArgb"/> representing the foreground color.
        /// </summary>
        public ColorArgb ForegroundColor { get; private set; }

        /// <summary>
        /// Gets a <see cref="ColorArgb"/> representing the background color.
        /// </summary>
        public ColorArgb BackgroundColor { get; private set; }

        /// <summary>
        /// Gets the <see cref="ChannelType"/> for the channel.
        /// </summary>
        public ChannelType ChannelType { get; private set; }

        /// <summary>
        /// String identifier used by Automation.
        /// </summary>
        public string ExternalIdentifier { get; private set; }

        /// <summary>
        /// Gets a list of annotation descriptors.
        /// </summary>
        public IEnumerable<Annotation> Annotations { get; private set; }

        /// <summary>
        /// Gets the local events for a channel.
        /// </summary>     
        public IEnumerable<ScheduledEvent> Events 
        {
            // RSNs the schedule no longer finds are skipped instead of yielding null.
            get { return _eventRsns.Select((ulong eventId) => new { eventId = eventId, scheduledEvent = Schedule.Events[eventId] })
                                   .Where(a => a.scheduledEvent != null)
                                   .Select(a => a.scheduledEvent); }
        }

        /// <summary>
        /// Adds an event.
        /// </summary>
        /// <param name="scheduledEvent">A <see cref="ScheduledEvent"/> instance.</param>
        public void AddEvent(ScheduledEvent scheduledEvent)
        {
            // The link runs both ways: the event gains this channel if missing, and the RSN is
            // added only once.
            if (!scheduledEvent.ChannelRsns.Any(channelRsn => channelRsn == Rsn))
            {
                scheduledEvent.AddChannel(Rsn);
            }

            ulong eventRsn = scheduledEvent.Rsn;
            if (!_eventRsns.Contains(eventRsn))
            {
                _eventRsns.Add(eventRsn);
            }
        }

		/// <summary>
		/// Removes a local event.
		/// </summary>
		/// <param name="rsn">RSN of the event to be removed.</param>
		public void RemoveLocalEvent(ulong rsn)
		{
			_eventRsns.Remove(rsn);
		}

        /// <summary>
        /// Gets past events for a channel from time.
        /// </summary>
        /// <param name="time">Time the past events you'd like to see begin.</param>
        /// <returns>An <see cref="ScheduledEvent"/> collection.</returns>
        public IEnumerable<ScheduledEvent> PastEvents(DateTime time)
        {
            // Infinite events never count as past.
            IEnumerable<ScheduledEvent> result =
                from scheduledEvent in Events
                where !scheduledEvent.IsInfinite
                select scheduledEvent;

            foreach (ScheduledEvent scheduledEvent in result)
            {
                bool addEvent = false;
                if (scheduledEvent.OccurrencesAfter(time).Any() == false)
                {
                    addEvent = true;

                    var firstOccurrenceOrderedByBegin = scheduledEvent.OccurrencesBefore(time).FirstOrDefault();

                    // An event with no later occurrence is not past while the postroll of the
                    // occurrence returned first by OccurrencesBefore still reaches the given time.
                    if (firstOccurrenceOrderedByBegin != null && firstOccurrenceOrderedByBegin.PostrollEnd >= time)
                    {
                            addEvent = false;
                    }
                }

                if (addEvent == true)
                {
                    yield return scheduledEvent;
                }
            }
        }

        /// <summary>
        /// Collects the occurrences within the specified range.
        /// </summary>
        /// <typeparam name="TNode">A type derived from <see cref="ScheduledEvent.Node"/>.</typeparam>
        /// <param name="time">Minimum time occurrences should be collected.</param>
        /// <param name="max">Maximum time occurrences should be collected.</param>
        /// <param name="nodeSelector">Selector delegate to convert minimal <see cref="ScheduledEvent.Node"/> instances to appropriate representations.</param>
        /// <param name="comparison">Comparison delegate.</param>
        /// <returns>A list of occurrences.</returns>
        public List<TNode> CollectOccurrences<TNode>(DateTime time, DateTime max, Func<ScheduledEvent.Node, TNode> nodeSelector, Comparison<TNode> comparison = null) where TNode : ScheduledEvent.Node
        {
            return Schedule.CollectOccurrences<TNode>(time, max, nodeSelector, this, comparison);
        }

        /// <summary>
        /// Collects the occurrences within the specified range.
        /// </summary>
        /// <param name="time">Minimum time occurrences should be collected.</param>
        /// <param name="max">Maximum time occurrences should be collected.</param>
        /// <returns>A list of occurrences.</returns>
        public List<ScheduledEvent.Node> CollectOccurrences(DateTime time, DateTime max)
        {
            return Schedule.CollectOccurrences<ScheduledEvent.Node>(time, max, node => node, this);
        }

        /// <summary>
        /// Checks wether annotations are allowed for the given channel.
        /// </summary>
        /// <param name="annotationIndex">The index of the annotation.</param>
        /// <returns>True if annotation is allowed, false otherwise.</returns>
        public bool IsAnnotationPermitted(int annotationIndex)
        {
            // Bit n of the permitted mask allows annotation index n; until the feed sets the mask,
            // no annotation is allowed.
            return (_permittedChannelsMask & (1 << annotationIndex)) != 0;
        }

        public override string ToString()
        {
            if (Name == null)
            {
                return string.Empty;
            }
            return Name;
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
            switch (node.Id)
            {
                case EExpress.uint32_DatabaseView_SchedulingChannel_PermittedAnnotations:
                    ReadAnnotations(node);
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }
            return true;
        }

        private uint _permittedChannelsMask = 0;

        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            switch (node.Id)
            {
                case EExpress.oid_DatabaseView_Channel_Name:
                    Name = node.GetValue<string>();
                    break;
                case EExpress.string_DatabaseView_SchedulingChannel_Nick:
                    Nick = node.GetValue<string>();
                    break;
                case EExpress.oid_DatabaseView_Channel_Comment:
                    Comment = node.GetValue<string>();
                    break;
                case EExpress.uint32_DatabaseView_SchedulingChannel_ForegroundColor:
                    ForegroundColor = node.GetValue<ColorArgb>();
                    break;
                case EExpress.uint32_DatabaseView_SchedulingChannel_BackgroundColor:
                    BackgroundColor = node.GetValue<ColorArgb>();
                    break;
                case EExpress.int32_DatabaseView_SchedulingChannel_ChannelType:
                    {
                        switch (node.GetValue<int>())
                        {
                            // Only 1 and 2 are mapped; any other value leaves ChannelType
                            // unchanged.
                            case 1:
                                ChannelType = ChannelType.Scheduling;
                                break;
                            case 2:
                                ChannelType = ChannelType.Reporting;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case EExpress.int32_DatabaseView_SchedulingChannel_ExternalAccess:
                    ExternalIdentifier = node.GetValue<string>();
                    break;
                case EExpress.uint32_DatabaseView_SchedulingChannel_PermittedAnnotations:
                    _permittedChannelsMask = node.GetValue<uint>();
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }

            return true;
        }

        private void ReadAnnotations(ExpressNode node)
        {
            // An empty container gives an empty sequence rather than null, so Annotations can be
            // looped over once read.
            if (node.Count > 0)
            {
                var annotations = new List<Annotation>(node.Count);
                foreach (ExpressNode anchor in node)
                {
                    var value = anchor.FirstOrDefault();
                    // Entries without a value node are skipped; a value that is absent reads as an
                    // empty string.
                    if (value != null)
                    {
                        annotations.Add(new Annotation(anchor.Index, value.GetValue<string>(string.Empty)));
                    }
                }
                Annotations = annotations;
            }
            else
            {
                Annotations = Enumerable.Empty<Annotation>();
            }
        }
    }
}
