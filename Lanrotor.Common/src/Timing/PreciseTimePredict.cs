/*
 * Picks a future switch time on the frame grid of a 50 Hz or 60 Hz signal. Frame boundaries are
 * counted from the start of now's current second. The result lies half a period past a boundary,
 * using the offset from s_offset. Default mode takes the boundary after now plus the delay, while
 * Exact takes the boundary at or before it. Any nanoseconds past one second are carried into
 * now.Seconds.
 */
using System;

namespace Lanrotor.Common.Timing
{
    public static class PreciseTimePredict
    {
        /// <summary>
        /// Indexed by (int)frequency, so entry order must follow the Frequency values. At 60 Hz the
        /// integer division truncates the period to 16_666_666 ns.
        /// </summary>
        private static readonly long[] s_period = new[]
        {
            // 50 hz, 20ms, 20_000_000ns
            FramesPerSecondToPeriodInNanoseconds(50),

            // 60hz, 16.666*, 16_666_666ns
            FramesPerSecondToPeriodInNanoseconds(60)
        };

        private static readonly long[] s_offset = new[]
        {
            // 50 hz, 10ms, 10_000_000ns
            FramesPerSecondToOffsetInNanoseconds(50),

            // 60hz, 8.333ms, 8_333_333ns
            FramesPerSecondToOffsetInNanoseconds(60)
        };

        public static PreciseTime GetPreferredSwitchTimeAuto(
            PreciseTime now,
            Frequency frequency,
            long framesToSkipOrDelayInMs,
            PredictMode mode)
        {
            switch (mode)
            {
                case PredictMode.Default:
                    return GetPreferredSwitchTime(now, frequency, framesToSkipOrDelayInMs);

                case PredictMode.Exact:
                    return GetPreferredSwitchTimeExact(now, frequency, framesToSkipOrDelayInMs);

                default:
                    // Any mode besides Default and Exact is rejected, with its numeric value in
                    // the message.
                    throw new ArgumentException($"An invalid mode has been specified ({(int)mode}).");
            }
        }

        public static PreciseTime GetPreferredSwitchTime(
            PreciseTime now,
            Frequency frequency,
            long minimumDelay)
        {
            var period = s_period[(int)frequency];

            // Example at 50 Hz: now = 10 s + 5_000_000 ns and minimumDelay 30 ms give (5_000_000 +
            // 30_000_000) / 20_000_000 = frame 1.
            var nanosecondsToFrame = (now.Nanoseconds + minimumDelay * Time.OneMillisecondAsNanoseconds) / period;

            var extraOffset = s_offset[(int)frequency];
            // Continuing the example: (1 + 1) * 20_000_000 + 10_000_000 = 50_000_000 ns, so the
            // result is 10 s + 50_000_000 ns.
            var extraNanoseconds = ((nanosecondsToFrame + 1) * period) + extraOffset;

            var extraSeconds = extraNanoseconds / Time.OneSecondAsNanoseconds;

            var rawSeconds = now.Seconds + extraSeconds;
            var nanoseconds = extraNanoseconds % Time.OneSecondAsNanoseconds;

            return PreciseTime.From(rawSeconds, nanoseconds);
        }

        public static PreciseTime GetPreferredSwitchTimeExact(
            PreciseTime now,
            Frequency frequency,
            long minimumDelay)
        {
            var period = s_period[(int)frequency];

            // Rounds now plus the delay down to a boundary. Same example: 35_000_000 / 20_000_000
            // * 20_000_000 = 20_000_000. That is not below 5_000_000, so adding the 10_000_000
            // offset gives 10 s + 30_000_000 ns.
            var totalNanoseconds = ((now.Nanoseconds + minimumDelay * Time.OneMillisecondAsNanoseconds) / period) * period;

            // Only matters when the rounded boundary falls before now itself. Each step moves one
            // period later.
            while (totalNanoseconds < now.Nanoseconds)
            {
                totalNanoseconds += period;
            }

            totalNanoseconds += s_offset[(int)frequency];

            var rawSeconds = now.Seconds + totalNanoseconds / Time.OneSecondAsNanoseconds;
            var nanoseconds = totalNanoseconds % Time.OneSecondAsNanoseconds;

            return PreciseTime.From(rawSeconds, nanoseconds);
        }

        private static long FramesPerSecondToPeriodInNanoseconds(long fps)
        {
            return Time.OneSecondAsNanoseconds / fps;
        }

        /// <summary>
        /// Half a period: 10_000_000 ns at 50 Hz, 8_333_333 ns at 60 Hz.
        /// </summary>
        private static long FramesPerSecondToOffsetInNanoseconds(long fps)
        {
            return Time.OneSecondAsNanoseconds / fps / 2;
        }
    }
}
