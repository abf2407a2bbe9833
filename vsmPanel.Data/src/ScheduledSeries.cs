/*
 * Keeps the events of one series sorted by the begin time of each event's first occurrence.
 * UpdateWholeSeries, UpdateChosenDates and DeleteChoosenDates each start a fresh _returnedEvents
 * list, fill it with cloned or newly built events, and return it. The private Update overloads
 * clone each matching entry and copy over only the fields that differ between the schedule's
 * stored event and the edited one. Entries whose time of day moved, or that were deleted, are
 * removed from the dictionary. Updated events that land on an already used begin time set
 * OccurrencesCollided instead of being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace vsmPanel.Data
{
    public class ScheduledSeries : SortedDictionary<DateTime, ScheduledEvent>
    {
        public ScheduledSeries(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                // With no id, a braced GUID string is used; it never parses as a long, so
                // IsImported is false for such a series.
                Id = Guid.NewGuid().ToString("B");
            }
            else
            {
                Id = id;
            }
            OccurrencesCollided = false;
        }

        public string Id
        {
            get;
        }

        public bool OccurrencesCollided
        {
            get;
            set;
        }

        public ScheduledEvent Head
        {
            get
            {
                // Keys are sorted ascending, so Head is the earliest event, or null for an empty
                // series.
                if (Keys.Count == 0)
                {
                    return null;
                }

                var first = Keys.First();
                return this[first];
            }
        }

        public string Name
        {
            get
            {
                if (Head != null)
                {
                    return Head.Name;
                }
                else
                {
                    return Id;
                }
            }
        }

        public IEnumerable<DateTime> Occurrences
        {
            get
            {
                return Keys;
            }
        }

        public IEnumerable<SchedulingChannel> UsedChannels
        {
            get 
            {
                // The HashSet drops duplicates when several events share a channel.
                HashSet<SchedulingChannel> usedChannels = new HashSet<SchedulingChannel>();
                foreach (var evt in Values)
                {
                    foreach(ulong channelRsn in evt.ChannelRsns)
                    {
                        usedChannels.Add(evt.Schedule.Channels[channelRsn]);
                    }
                }
                return usedChannels;
            }
        }

        public bool IsImported
        {
            get
            {
                long value = 0L;
                // True only when Id parses as a long.
                return long.TryParse(Id, out value);
            }
        }

        public void Add(ScheduledEvent evt)
        {
            // Only the first occurrence's Begin is used as the key; an event whose begin is
            // already present is silently ignored.
            DateTime begin = evt.Occurrences.First().Begin;

            if (!ContainsKey(begin))
            {
                Add(begin, evt);
            }
        }

        public void Remove(ScheduledEvent evt)
        {
            Remove(evt.First.Begin);
        }

        /// <summary>
        /// Shared result list; each public edit method replaces it with a new list, so a previously
        /// returned list is not altered by later calls.
        /// </summary>
        private List<ScheduledEvent> _returnedEvents;

        public List<ScheduledEvent> UpdateWholeSeries(ScheduledEvent editedEvent)
        {
            // The stored event is found by the edited event's Rsn, so Update can tell which fields
            // the user actually changed.
            ScheduledEvent originalEvent = editedEvent.Schedule.FindEvent(editedEvent.Rsn);
            _returnedEvents = new List<ScheduledEvent>();
            return Update(originalEvent, editedEvent, Keys);
        }

        public List<ScheduledEvent> UpdateChosenDates(ScheduledEvent editedEvent, IEnumerable<DateTime> scheduledDates)
        {
            _returnedEvents = new List<ScheduledEvent>();

            Schedule schedule = editedEvent.Schedule;

            ScheduledEvent originalEvent = schedule.FindEvent(editedEvent.Rsn);

            // Both sets hold calendar dates only. Example: keys on days D1 and D2 at 10:00, chosen
            // days D2 and D3, gives addBegins = {D3}; a new event is built at D3 plus the edited
            // begin's time of day.
            HashSet<DateTime> seriesOccurrences = new HashSet<DateTime>(Keys.Select((DateTime date) => { DateTime dt = date; return dt.Date; }));
            HashSet<DateTime> dateOccurrences = new HashSet<DateTime>(scheduledDates.Select((DateTime date) => { DateTime dt = date; return dt.Date; }));

            HashSet<DateTime> addBegins = new HashSet<DateTime>(dateOccurrences);
            addBegins.ExceptWith(seriesOccurrences);

            foreach (var begin in addBegins)
            {
                ScheduledOccurrence editedOccurrence = editedEvent.Occurrences.First();

                DateTime newBegin = begin + editedOccurrence.Begin.TimeOfDay;

                ScheduledEvent newEvent = new ScheduledEvent(schedule, newBegin, editedOccurrence.Duration)
                {
                    Name = editedEvent.Name,
                    AutomationIdentifier = "", //Intentionally set to empty string.
                    SeriesIdentifier = Id,
                    AutomationPriority = editedEvent.AutomationPriority
                };

                newEvent.SetChannels(new List<ulong>(editedEvent.ChannelRsns));
                newEvent.IsLocked = editedEvent.IsLocked;
                newEvent.IsAutomationAcknowledged = editedEvent.IsAutomationAcknowledged;
                newEvent.Preroll = editedEvent.Preroll;
                newEvent.Postroll = editedEvent.Postroll;

                _returnedEvents.Add(newEvent);
            }

            // Dates already in the series are then updated; new events sit ahead of them in the
            // returned list.
            return Update(originalEvent, editedEvent, dateOccurrences);
        }

        public List<ScheduledEvent> DeleteChoosenDates(IEnumerable<DateTime> scheduledDates)
        {
            _returnedEvents = new List<ScheduledEvent>();
            // Unlike UpdateChosenDates, this matches the exact begin including time of day.
            // Iterating a separate set lets entries be removed from the dictionary inside the
            // loop.
            HashSet<DateTime> deleteBegins = new HashSet<DateTime>(Keys);
            deleteBegins.IntersectWith(scheduledDates);

            foreach (var begin in deleteBegins)
            {
                ScheduledEvent newEvent = (ScheduledEvent)this[begin].Clone();

                // The returned clone carries the delete disposition while the entry itself leaves
                // the series.
                newEvent.CreationDisposition = CreationDisposition.Delete;

                _returnedEvents.Add(newEvent);

                Remove(begin);
            }
            return _returnedEvents;
        }

        private List<ScheduledEvent> Update(ScheduledEvent originalEvent, ScheduledEvent editedEvent, IEnumerable<DateTime> targetBegins)
        {
            HashSet<DateTime> occuranceBeginDates = new HashSet<DateTime>();
            List<DateTime> eventBeginsToModify = new List<DateTime>();

            if (_returnedEvents == null)
            {
                _returnedEvents = new List<ScheduledEvent>();
            }

            // Targets are compared by date only, so any time of day in targetBegins is ignored.
            HashSet<DateTime> beginDates = new HashSet<DateTime>(targetBegins.Select((DateTime date) => { DateTime dt = date; return dt.Date; }));

            foreach (var begin in Keys)
            {
                if (beginDates.Contains(begin.Date))
                {
                    ScheduledEvent newEvent = Update(originalEvent, editedEvent, begin);
                    DateTime newEventBegin = newEvent.Occurrences.First().Begin;

                    // Removal is deferred to after the loop because Keys cannot change while being
                    // enumerated. The moved event is only returned, not re-added under its new
                    // begin.
                    if (newEventBegin.TimeOfDay != begin.TimeOfDay)
                    {
                        eventBeginsToModify.Add(begin);
                    }

                    // When two entries end up with the same begin, only the first is returned.
                    // Within this class the flag is only ever set to true after construction.
                    if (occuranceBeginDates.Contains(newEventBegin))
                    {
                        OccurrencesCollided = true;
                    }
                    else
                    {
                        occuranceBeginDates.Add(newEventBegin);
                        _returnedEvents.Add(newEvent);
                    }
                }
            }

            foreach (var begin in eventBeginsToModify)
            {
                Remove(begin);
            }
            return _returnedEvents;
        }

        private ScheduledEvent Update(ScheduledEvent originalEvent, ScheduledEvent editedEvent, DateTime date)
        {
            ScheduledEvent newEvent = (ScheduledEvent)this[date].Clone();

            ScheduledOccurrence originalOccurrence = originalEvent.Occurrences.First();
            ScheduledOccurrence editedOccurrence = editedEvent.Occurrences.First();

            ScheduledOccurrence newOccurrence = newEvent.Occurrences.First();

            // Begin must be set before Duration, because the Duration setter computes End from the
            // current Begin. Example: original 10:00 for 1 hour, edited 11:00 for 1 hour; the
            // entry on day D becomes D 11:00 to D 12:00.
            if (originalOccurrence.Begin.TimeOfDay != editedOccurrence.Begin.TimeOfDay
                || originalOccurrence.Duration != editedOccurrence.Duration)
            {
                newOccurrence.Begin = date.Date + editedOccurrence.Begin.TimeOfDay;
                newOccurrence.Duration = editedOccurrence.Duration;
            }

            // Copying only differing fields keeps per-occurrence customizations in fields the user
            // did not edit.
            if (originalEvent.Name != editedEvent.Name)
            {
                newEvent.Name = editedEvent.Name;
            }

            if (originalEvent.AutomationPriority != editedEvent.AutomationPriority)
            {
                newEvent.AutomationPriority = editedEvent.AutomationPriority;
            }

            if (originalEvent.IsLocked != editedEvent.IsLocked)
            {
                newEvent.IsLocked = editedEvent.IsLocked;
            }

            if (originalEvent.IsAutomationAcknowledged != editedEvent.IsAutomationAcknowledged)
            {
                newEvent.IsAutomationAcknowledged = editedEvent.IsAutomationAcknowledged;
            }

            // SequenceEqual is order-sensitive, so merely reordering the same channels counts as a
            // change.
            if (!originalEvent.ChannelRsns.SequenceEqual(editedEvent.ChannelRsns))
            {
                newEvent.SetChannels(new List<ulong>(editedEvent.ChannelRsns));
            }

            if (originalEvent.Preroll != editedEvent.Preroll)
            {
                newEvent.Preroll = editedEvent.Preroll;
            }

            if (originalEvent.Postroll != editedEvent.Postroll)
            {
                newEvent.Postroll = editedEvent.Postroll;
            }

            return newEvent;
        }
    }
}
