/*
 * Keeps a process-wide clock in file-time ticks (100 ns units) that follows times passed to Sync.
 * Between syncs it advances with the millisecond counter, and it falls back to the system clock
 * plus a stored offset when no sync has arrived for a while.
 */
using System;
using vsmPanel.Lib.Interop;

namespace vsmPanel.Base
{
	public class Time
	{
		public const long Ticks_msDivider = 10 * 1000;

		public const long Ticks_sDivider = 10 * 1000 * 1000;

		public const long Ticks_EpochBias = 116444736000000000;

		private long _baseFileTime;
		private long _systemOffsetTicks;
		private long _adjustmentTicks;

		private int _syncMs;

		private object _sync = new object();

		private Time()
		{
		}

		static Time()
		{
			Instance = new Time();
		}

		public static Time Instance
		{
			get;
			private set;
		}

		public long Current
		{
			get
			{
				var ms = TickCount;
				lock (_sync)
				{
					// Before the first sync, or more than two minutes after the last one,
					// extrapolating the tick counter is not used.
					if (_baseFileTime == 0 || ms - _syncMs > 2 * 60 * 1000)
					{
						return this.GetSystemFileTime() + _systemOffsetTicks;
					}
					else
					{
						return this.GetCurrentFileTime(ms);
					}
				}
			}
		}

		public long CurrentSeconds
		{
			get { return Current / Ticks_sDivider; }
		}

		public DateTime Now
		{
			get
			{
				if (_baseFileTime == 0)
				{
					return DateTime.Now;
				}
				return DateTime.FromFileTime(Current);
			}
		}

		public long SyncFileTime
		{
			get;
			private set;
		}

		public void Sync(long fileTime)
		{
			SyncFileTime = fileTime;
			int ms = TickCount;
			lock (_sync)
			{
				if (_baseFileTime == 0)
				{
					_baseFileTime = fileTime;
				}
				else
				{
					var current = GetCurrentFileTime(ms);
					var offset = fileTime - current;
					// A gap above 1,000,000 ticks (100 ms) snaps to the new time.
					if (Math.Abs(offset) > 1000000)
					{
						_baseFileTime = fileTime;
						_adjustmentTicks = 0;
					}
					else
					{
						// Smaller gaps are slewed in eighths: an 80 ms gap raises the adjustment
						// by 10 ms, keeping base plus adjustment at the current value.
						_baseFileTime = current - _adjustmentTicks;
						_adjustmentTicks += offset / 8;
					}
				}
				_syncMs = ms;
				_systemOffsetTicks = _baseFileTime + _adjustmentTicks - this.GetSystemFileTime();
			}
		}

		/// <summary>
		/// Create and Release must be called in pairs.
		/// </summary>
		public static void Create()
		{
			// time setting to 1ms
			PInvoke.TimeBeginPeriod(1);
		}

		public static int TickCount
		{
			get { return (int)PInvoke.TimeGetTime(); }
		}

		public static void Release()
		{
			PInvoke.TimeEndPeriod(1);
		}

		private long GetCurrentFileTime(int ms)
		{
			return _baseFileTime + _adjustmentTicks + (ms - _syncMs) * Ticks_msDivider;
		}

		private long GetSystemFileTime()
		{
			return DateTime.Now.ToFileTimeUtc();
		}
	}
}
