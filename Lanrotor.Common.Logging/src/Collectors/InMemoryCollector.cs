/*
 * Buffers log messages in memory and hands them in batches to subscribers of the Flushed event.
 * WriteToTarget stamps each message, sends it into a ThreadPipe and counts it. Flush resets the
 * count, takes what has been received and raises Flushed with the array. Flush runs on a
 * thread-pool timer every FlushPeriod milliseconds, and on the writing thread as soon as the count
 * passes Capacity.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging.Collectors
{
    public sealed class InMemoryCollector : Collector, IDisposable
    {
        public const string CapacityPropertyName = "Capacity";
        public const string FlushPeriodPropertyName = "FlushPeriod";
        public const string FlushThresholdPropertyName = "FlushThreshold";
        public const string LogTimeStampPropertyName = "LogTimeStamp";

        private readonly ThreadPipe<LogMessage> _messages = new ThreadPipe<LogMessage>(1024, 16);
        private readonly Timer _timer;
        /// <summary>
        /// Messages sent since the last Flush, compared against _capacity to force an early flush.
        /// </summary>
        private volatile int _count;
        private long _capacity;
        private long _threshold;
        private bool _logTimeStamp;
        private bool _disposed;


        public InMemoryCollector(string name, IReadOnlySeverityMap map)
            : base(
                name,
                map,
                new Tuple<string, Variant>(CapacityPropertyName, new Variant(4096)),
                new Tuple<string, Variant>(FlushPeriodPropertyName, new Variant(1000)),
                new Tuple<string, Variant>(FlushThresholdPropertyName, new Variant(16)),
                new Tuple<string, Variant>(LogTimeStampPropertyName, new Variant(true)))
        {
            // Reads the default Capacity of 4096 through the store; the timer starts at 1000 ms,
            // matching the default FlushPeriod.
            _capacity = this.Capacity;
            _timer = new Timer(
                Tick,
                null,
                TimeSpan.FromMilliseconds(1000.0),
                TimeSpan.FromMilliseconds(1000.0));
            _logTimeStamp = this[LogTimeStampPropertyName].Value.AsBool();
        }

        ~InMemoryCollector()
        {
            Dispose(false);
        }

        public int Capacity
        {
            get
            {
                return this[CapacityPropertyName].Value.AsInt32();
            }
            set
            {
                this[CapacityPropertyName].Value = new Variant(value);
            }
        }

        public int FlushPeriod
        {
            get
            {
                return this[FlushPeriodPropertyName].Value.AsInt32();
            }
            set
            {
                this[FlushPeriodPropertyName].Value = new Variant(value);
            }
        }

        public int FlushThreshold
        {
            get
            {
                return this[FlushThresholdPropertyName].Value.AsInt32();
            }
            set
            {
                this[FlushThresholdPropertyName].Value = new Variant(value);
            }
        }

        public bool LogTimeStamp
        {
            get
            {
                return this[LogTimeStampPropertyName].Value.AsBool();
            }
            set
            {
                this[LogTimeStampPropertyName].Value = new Variant(value);
            }
        }

        public event EventHandler<FlushedEventArgs> Flushed;

        public void Flush()
        {
            // The count is reset before the pipe is read, so messages sent meanwhile count toward
            // the next batch.
            _count = 0;
            LogMessage[] messages = _messages.Receive().ToArray();
            // No event is raised for an empty batch, so a timer tick with nothing queued does
            // nothing.
            if (messages.Length != 0)
                Flushed.Raise(this, new FlushedEventArgs(this, messages));
        }

        protected override void WriteToTarget(Severity severity, string message)
        {
            // Local time on a 12-hour clock with an AM/PM marker, as in FileWriter.
            if (_logTimeStamp)
                message = string.Format("[{0}] {1}", DateTime.Now.ToString("yyyy-MM-dd - hh:mm:ss.fff tt", CultureInfo.InvariantCulture), message);
            _messages.Send(new LogMessage(severity, message, null, null));
            ++_count;
            // Flushes once the count exceeds the capacity: with 4096, the 4097th message triggers
            // the flush on the caller's thread, and the Flushed handlers run there.
            if (_count <= (int)_capacity)
                return;
            this.Flush();
        }

        protected override void OnCustomPropertyChanged(Property<Variant> property)
        {
            base.OnCustomPropertyChanged(property);

            if (property.Name == CapacityPropertyName)
            {
                // Clamped to 0..64000; with 0, every message exceeds the capacity and is flushed
                // at once.
                _capacity = (int)Math.Min(Math.Max(0L, property.Value.AsInt64()), 64000L);
            }
            else if (property.Name == FlushThresholdPropertyName)
            {
                _threshold = property.Value.AsInt32();
            }
            else if (property.Name == LogTimeStampPropertyName)
            {
                _logTimeStamp = property.Value.AsBool();
            }
            else if (property.Name == FlushPeriodPropertyName)
            {
                // Negative periods count as 0, which stops the timer (a -1 ms span means
                // infinite); positive values below 100 are raised to 100 ms, so 20 becomes 100.
                int milliseconds = Math.Max(0, property.Value.AsInt32());
                if (milliseconds == 0)
                {
                    _timer.Change(TimeSpan.FromMilliseconds(-1.0), TimeSpan.FromMilliseconds(-1.0));
                }
                else
                {
                    if (milliseconds < 100)
                    {
                        milliseconds = 100;
                    }

                    _timer.Change(
                        TimeSpan.FromMilliseconds((double)milliseconds),
                        TimeSpan.FromMilliseconds((double)milliseconds));
                }
            }
        }

        private void Tick(object unused)
        {
            Flush();
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                // Only the timer is stopped; messages still in the pipe stay there until Flush is
                // called.
                _timer.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Carries the collector that flushed and the array of messages taken in that flush.
        /// </summary>
        public sealed class FlushedEventArgs : EventArgs
        {
            internal FlushedEventArgs(
                InMemoryCollector collector,
                LogMessage[] messages)
            {
                Collector = collector;
                Messages = messages;
            }

            public InMemoryCollector Collector { get; }

            public LogMessage[] Messages { get; }
        }
    }
}
