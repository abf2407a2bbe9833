using System;
using System.Text;
using vsmPanel.Base;
using vsmPanel.Lib;
using vsmPanel.Lib.Xml;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    /// <summary>
    /// Represents the occurrence (or n-tuple) of a <see cref="ScheduledEvent"/> instance.
    /// </summary>
    public sealed class ScheduledOccurrence : DataObject, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ScheduledOccurrence"/>.
        /// </summary>
        /// <param name="scheduledEvent">A <see cref="ScheduledEvent"/> instance to which the occurrence should belong.</param>
        /// <param name="type">Type of the object.</param>
        public ScheduledOccurrence(ScheduledEvent scheduledEvent, OccurrenceType type)
        {
            Type = type;
            Event = scheduledEvent;
            // A new occurrence starts at the next whole minute and lasts one hour; for example,
            // 10:07:30 gives 10:08 to 11:08.
            DateTime now = Tools.RoundTimeToNextMinute(Time.Instance.Now);
            Begin = now;
            End = now + new TimeSpan(1, 0, 0);
            // MinValue means no final time; ToXml writes it as zero.
            FinalTime = DateTime.MinValue;
            DayOfMonthMask = 0L;
            MonthMask = 0;
            DayOfWeekMask = 0L;
        }

        /// <summary>
        /// Gets the type of the occurrence.
        /// </summary>
        public OccurrenceType Type
        {
            get;
        }

        /// <summary>
        /// Indicates if the occurrence is marked for deletion.
        /// </summary>
        public bool IsMarkedForDeletion
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="ScheduledEvent"/> the occurrence belongs to.
        /// </summary>
        public ScheduledEvent Event
        {
            get;
            set;
        }

        /// <summary>
        /// Time the occurrence begins.
        /// </summary>
        public DateTime Begin
        {
            get;
            set;
        }

        /// <summary>
        /// Time the occurrence ends.
        /// </summary>
        public DateTime End
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum amount of repeats this occurrence will have.
        /// </summary>
        public uint MaxRepeats
        {
            get;
            set;
        }

        /// <summary>
        /// The final time of the occurrence.
        /// </summary>
        public DateTime FinalTime
        {
            get;
            set;
        }

        /// <summary>
        /// The repeat mode of this occurrence.
        /// </summary>
        public RepeatMode RepeatMode
        {
            get;
            set;
        }

        /// <summary>
        /// Interval the occurrence will repeat.
        /// </summary>
        public TimeSpan Interval
        {
            get;
            set;
        }

        /// <summary>
        /// A dword mask to block individual days.
        /// </summary>
        public ulong DayOfMonthMask
        {
            get;
            set;
        }

        /// <summary>
        /// A qword mask to block individual weeks and weekdays.
        /// </summary>
        public ulong DayOfWeekMask
        {
            get;
            set;
        }

        /// <summary>
        /// A word mask to block a number of months in a year.
        /// </summary>
        public int MonthMask
        {
            get;
            set;
        }

        /// <summary>
        /// Is the occurrence infinite?
        /// </summary>
        public bool IsInfinite
        {
            get;
            private set;
        }

        /// <summary>
        /// Duration of the occurrence.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return End - Begin;
            }
            set
            {
                End = Begin + value;
            }
        }

        /// <summary>
        /// Is the schedule object valid?
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A FileTime of zero is the 1601 epoch, which ReadExpressAttribute gets when the
                // feed sends 0; either end at that value makes the occurrence invalid.
                return Begin.ToFileTime() != 0 && End.ToFileTime() != 0;
            }
        }

        /// <summary>
        /// Resets the RSN for export.
        /// </summary>
        public void ResetRsn()
        {
            Rsn = 0u;
        }

        /// <summary>
        /// Returns a value indicating if a given time value is masked to be included on the schedule.
        /// </summary>
        /// <param name="timeValue">The value to be checked for inclusion.</param>
        /// <param name="toTry">Value for the next time to try.</param>
        /// <param name="forward">Indicates that the next step should be done forward or backwards.</param>
        /// <returns>True if masked, false otherwise.</returns>
        public bool IsMasked(long timeValue, ref long toTry, bool forward)
        {
            // toTry is reset first, so a false result always leaves it at 0.
            toTry = 0;
            if (timeValue == 0)
            {
                return false;
            }
            DateTime dt = new DateTime(timeValue);
            // Bit n of MonthMask allows month n+1, so January is bit 0. A zero mask allows every
            // month. A blocked month skips to the first of the next or previous month.
            if (MonthMask != 0 && (MonthMask & (1 << (dt.Month - 1))) == 0)
            {
                dt = dt.AddMonths(forward ? 1 : -1);
                dt = new DateTime(dt.Year, dt.Month, 1);
                toTry = dt.Ticks;
                return true;
            }
            // Bit n of DayOfMonthMask allows day n+1, so day 1 is bit 0. Only the low 32 bits are
            // tested.
            if (DayOfMonthMask != 0 && (DayOfMonthMask & (uint)(1 << (dt.Day - 1))) == 0)
            {
                // The next try is midnight plus one tick, moved one day forward or back, so it
                // lands just inside the neighbouring day.
                dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 1);
                toTry = dt.Ticks;
                if (forward)
                {
                    toTry += TimeSpan.TicksPerDay;
                }
                else
                {
                    toTry -= TimeSpan.TicksPerDay;
                }
                return true;
            }
            if (DayOfWeekMask != 0)
            {
                // Hour 5 is only a time of day on the first of the month; only its weekday is
                // used.
                DateTime firstOfMonth = new DateTime(dt.Year, dt.Month, 1, 5, 0, 0);
                int idxWeek = (int)firstOfMonth.DayOfWeek;
                if (idxWeek > 0)
                {
                    // This maps the weekday of the 1st onto a Monday-first index, so Monday is 0
                    // and Sunday is 6.
                    --idxWeek;
                }
                else
                {
                    idxWeek = 6;
                }
                // Each week row of the month takes 8 bits, with the weekday (Sunday 0) as bit
                // offset. For example, if the 1st is a Wednesday (offset 2), the 10th is in row
                // (2+9)/7 = 1 and is a Friday (5), so it is bit 13.
                idxWeek = 8 * ((idxWeek + dt.Day - 1) / 7) + (int)dt.DayOfWeek;
                if ((DayOfWeekMask & (1UL << idxWeek)) == 0)
                {
                    dt = dt.Date;
                    toTry = dt.Ticks;
                    if (forward)
                    {
                        toTry += TimeSpan.TicksPerDay;
                    }
                    else
                    {
                        toTry -= TimeSpan.TicksPerDay;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the repeat interval in ticks for the repeat mode of the occurrence.
        /// </summary>
        /// <returns>The interval in ticks, or 0 if the repeat mode has no fixed interval.</returns>
        public long GetIntervalTicks()
        {
            // Monthly and other modes have no fixed step and return 0, so callers must not divide
            // by or loop on this value without checking it.
            long ticks = 0L;
            if (RepeatMode == RepeatMode.Interval)
            {
                ticks = Interval.Ticks;
            }
            else if (RepeatMode == RepeatMode.Daily)
            {
                ticks = TimeSpan.TicksPerDay;
            }
            else if (RepeatMode == RepeatMode.Weekly)
            {
                ticks = TimeSpan.TicksPerDay * 7;
            }
            return ticks;
        }

        /// <summary>
        /// Writes a occurrence tree to XML.
        /// </summary>
        /// <param name="oXml">The XML generator to use.</param>
        public void ToXml(XmlGenerator oXml)
        {
            oXml.Enter("Occurrence");
            oXml.NewElement("RSN", Rsn.ToRsnString());
            // An occurrence marked for deletion writes only its RSN and none of its schedule
            // fields.
            if (!IsMarkedForDeletion)
            {
                // The exported span includes the event's preroll and postroll, so Start and End
                // differ from Begin and End when the event has them.
                DateTime start = Begin;
                DateTime end = End;
                if (Event != null)
                {
                    start -= Event.Preroll;
                    end += Event.Postroll;
                }
                oXml.NewElement("Start", start.ToFileTime().ToString("X16"));
                oXml.NewElement("End", end.ToFileTime().ToString("X16"));
                oXml.NewElement("Repeats", MaxRepeats.ToString());
                oXml.NewElement("Final", FinalTime == DateTime.MinValue ? 0.ToString("X16") : FinalTime.ToFileTime().ToString("X16"));
                oXml.NewElement("RepeatMode", ((int)RepeatMode).ToString());
                oXml.NewElement("Interval", Interval.Ticks.ToString("X16"));
                // Only the low 32 bits of the day mask are written, as 8 hex digits, to match the
                // 32-bit value read back.
                oXml.NewElement("DayOfMonthMask", (DayOfMonthMask & 0xFFFFFFFF).ToString("X8"));
                oXml.NewElement("DayOfWeekMask", DayOfWeekMask.ToString("X16"));
                // The month mask is cut to 16 bits; bits above December are dropped.
                oXml.NewElement("MonthMask", (MonthMask & 0xFFFF).ToString("X4"));
            }
            oXml.Leave();
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
        {
            base.ReadExpressOverride(node, collector);
            // This runs after all attributes are read, so IsInfinite has been set from the End
            // value. An infinite occurrence gets a one-day span for display. Otherwise an End
            // before Begin is clamped to give a zero duration.
            if (IsInfinite)
            {
                End = Begin.AddDays(1);
            }
            else
            {
                if (End < Begin)
                {
                    End = Begin;
                }
            }
        }

        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            switch (node.Id)
            {
                case EExpress.oid_DatabaseView_ScheduledOccurrence_Start:
                    Begin = DateTime.FromFileTime(node.GetValue<long>());
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_End:
                    {
                        long value = node.GetValue<long>();
                        // An End of 0 on the feed marks the occurrence as infinite, not as a real
                        // time.
                        IsInfinite = value == 0; // marked as infinite
                        End = DateTime.FromFileTime(value);
                    }
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_Final:
                    {
                        long value = node.GetValue<long>();
                        // A Final of 0 means no final time and maps to MinValue, matching what
                        // ToXml writes.
                        if (value == 0)
                        {
                            FinalTime = DateTime.MinValue;
                        }
                        else
                        {
                            FinalTime = DateTime.FromFileTime(value);
                        }
                    }
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_Interval:
                    Interval = new TimeSpan(node.GetValue<long>());
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_RepeatMode:
                    RepeatMode = (RepeatMode)node.GetValue<int>();
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_Repeats:
                    MaxRepeats = node.GetValue<uint>();
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_DayOfMonthMask:
                    DayOfMonthMask = node.GetValue<uint>();
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_DayOfWeekMask:
                    DayOfWeekMask = node.GetValue<ulong>();
                    break;
                case EExpress.oid_DatabaseView_ScheduledOccurrence_MonthMask:
                    MonthMask = node.GetValue<int>();
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Type == OccurrenceType.Exclusion ? "-- " : "++ ");
            sb.Append(Begin.ToString() + " - ");
            sb.Append(End.ToString() + " ");
            sb.Append(RepeatMode.ToString());
            return sb.ToString();
        }

        public object Clone()
        {
            // This is a shallow copy, so Event still points to the same ScheduledEvent as the
            // source.
            return MemberwiseClone() as ScheduledOccurrence;
        }
    }
}
