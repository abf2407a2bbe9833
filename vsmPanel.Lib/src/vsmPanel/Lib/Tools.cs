using System;
using System.Text;
using System.IO;
using System.Reflection;
using vsmPanel.Lib.Interop;

namespace vsmPanel.Lib;

/// <summary>
/// Class aggregating various static utility methods.
/// </summary>
public static class Tools
{
    /// <summary>
    /// Cached on first access to TempPath and never refreshed.
    /// </summary>
    private static string s_sTempPath;

    /// <summary>
    /// Throws an ArgumentNullException if the parameter rpassed is null.
    /// </summary>
    /// <param name="param">Parameter value to check.</param>
    /// <param name="paramName">Name of the parameter.</param>
    public static void ThrowIfNull(object param, string paramName)
    {
        if (param == null)
        {
            throw new ArgumentNullException(paramName);
        }
    }

    /// <summary>
    /// Executes a void delegate and encapsulates exceptions.
    /// </summary>
    /// <param name="action">Delegate to execute.</param>
    /// <returns>True if delegate executed without exceptions
    /// false otherwise.</returns>
    public static bool Try(VoidDelegate0 action)
    {
        try
        {
            action();
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Convenience method for setting value type variables and returning whether
    /// the value has changed.
    /// </summary>
    /// <param name="var">Variable to set.</param>
    /// <param name="value">Value to set in variable.</param>
    /// <returns>True if variable has changed otherwise false.</returns>
    public static bool Set<T>(ref T var, T value) where T : struct
    {
        // Uses Equals, so the value is assigned only when it really changes, and callers can use
        // the result to raise change notifications.
        if (!var.Equals(value))
        {
            var = value;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Swaps two values.
    /// </summary>
    public static void Swap<T>(ref T value1, ref T value2)
    {
        T temp = value1;
        value1 = value2;
        value2 = temp;
    }

    /// <summary>
    /// Directory of the executable that started the current process.
    /// </summary>
    public static string StartupPath
    {
        get
        {
            StringBuilder outPath = new StringBuilder(512);
            // Null module handle means the current executable; paths longer than 512 characters
            // are cut off.
            PInvoke.GetModuleFileName(IntPtr.Zero, outPath, outPath.Capacity);
            string executablePath = outPath.ToString();

            string path = System.IO.Path.GetDirectoryName(executablePath);
            if (path == null)
            {
                // For a root path GetDirectoryName gives null, so the root itself is returned.
                path = System.IO.Path.GetPathRoot(executablePath);
            }

            return path;
        }
    }


    /// <summary>
    /// Round a number to a given divider.
    /// </summary>
    /// <param name="nNumber">Number to round.</param>
    /// <param name="nDivider">Divider.</param>
    /// <returns>Rounded number.</returns>
    /// <exception cref="System.DivideByZeroException">If divider is 0.</exception>
    public static int RoundTo(int nNumber, int nDivider)
    {
        // For a negative number the remainder is moved into the positive range first:
        // RoundTo(-7, 5) gives -5 and RoundTo(-8, 5) gives -10.
        int rest = nNumber % nDivider;
        if (rest < 0)
            rest += nDivider;

        // Halves round up: RoundTo(12, 5) gives 10; RoundTo(13, 5) gives 15.
        if (rest < (nDivider - rest))
            nNumber -= rest;
        else
            nNumber += (nDivider - rest);

        return nNumber;
    }


    /// <summary>
    /// Subtract a value from a byte value, making sure
    /// the result does not drop below zero.
    /// </summary>
    /// <param name="uValue">Value to subtract from.</param>
    /// <param name="uSubtract">Value to subtract.</param>
    /// <returns>Subtracted value.</returns>
    public static byte SafeSubtract(byte uValue, byte uSubtract)
    {
        // Byte operands are widened to int, so the difference can be negative before it is
        // clamped: 3 - 5 becomes 0.
        return (byte)Math.Max(uValue - uSubtract, 0);
    }

    /// <summary>
    /// Add a value to a byte value, making sure
    /// the result does not go over 255.
    /// </summary>
    /// <param name="uValue">Value to add to.</param>
    /// <param name="uAdd">Value to add.</param>
    /// <returns>Value added.</returns>
    public static byte SafeAdd(byte uValue, byte uAdd)
    {
        // The sum is computed as an int, so 200 + 100 = 300 is caught here instead of wrapping to
        // 44.
        if ((uValue + uAdd) > 255)
        {
            return 255;
        }
        else
        {
            return (byte)(uValue + uAdd);
        }
    }


    /// <summary>
    /// Convert a DateTime object to a valid Timespan.
    /// </summary>
    /// <param name="dtTime">Time to convert.</param>
    /// <returns>The time of day of the given time.</returns>
    public static TimeSpan TimeToTimeSpan(DateTime dtTime)
    {
        return dtTime.TimeOfDay;
    }

    /// <summary>
    /// Combines a date and a time.
    /// </summary>
    /// <param name="dtDate">Date to use.</param>
    /// <param name="dtTime">Time to use.</param>
    /// <returns>Combined Date and Time.</returns>
    public static DateTime CombineDateAndTime(DateTime dtDate, DateTime dtTime)
    {
        // Milliseconds are dropped, and the result has Kind Unspecified whatever the inputs were.
        return new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtTime.Hour, dtTime.Minute, dtTime.Second);
    }


    /// <summary>
    /// Round a time to the minute it represents by resetting
    /// the seconds and milliseconds to none.
    /// </summary>
    /// <param name="dtTime">Time to round.</param>
    /// <returns>Rounded time.</returns>
    public static DateTime RoundTimeToMinute(DateTime dtTime)
    {
        // The new DateTime also loses the original Kind.
        return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day, dtTime.Hour, dtTime.Minute, 0);
    }

    /// <summary>
    /// Round a time up to the next minute if time specifies
    /// a value greater than the current minute.
    /// </summary>
    /// <param name="dtTime">Time to round.</param>
    /// <returns>Rounded time.</returns>
    public static DateTime RoundTimeToNextMinute(DateTime dtTime)
    {
        // Adding 59 s moves any time with seconds > 0 past the minute: 10:00:01 becomes 10:01:00.
        // With 0 s and only milliseconds, as in 10:00:00.5, it stays at 10:00.
        dtTime = dtTime.AddSeconds(59);
        return RoundTimeToMinute(dtTime);
    }

    /// <summary>
    /// Round a time up or down depending on the minute it represents.
    /// </summary>
    /// <param name="dtTime">Time to round.</param>
    /// <returns>Rounded time.</returns>
    public static DateTime RoundTimeToClosestMinute(DateTime dtTime)
    {
        if (dtTime.Second >= 30)
        {
            // 10:00:30 becomes 10:01:00, and 10:00:29 becomes 10:00:00.
            return RoundTimeToNextMinute(dtTime);
        }
        else
        {
            return RoundTimeToMinute(dtTime);
        }
    }

    /// <summary>
    /// Round a time to the second it represents by resetting
    /// the milliseconds to none.
    /// </summary>
    /// <param name="dtTime">Time to round.</param>
    /// <returns>Rounded time.</returns>
    public static DateTime RoundTimeToSecond(DateTime dtTime)
    {
        return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day, dtTime.Hour, dtTime.Minute, dtTime.Second, 0);
    }

    /// <summary>
    /// Round a time up if the milliseconds represented 
    /// by the time are more than half a second.
    /// </summary>
    /// <param name="dtTime">Time to round.</param>
    /// <returns>Rounded time.</returns>
    public static DateTime RoundTimeToClosestSecond(DateTime dtTime)
    {
        if (dtTime.Millisecond >= 500)
        {
            return RoundTimeToNextSecond(dtTime);
        }
        else
        {
            return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day, dtTime.Hour, dtTime.Minute, dtTime.Second, 0);
        }
    }

    /// <summary>
    /// Round a time up to the next second if time specifies
    /// a value greater than zero milliseconds.
    /// </summary>
    /// <param name="dtTime">Time to round.</param>
    /// <returns>Rounded time.</returns>
    public static DateTime RoundTimeToNextSecond(DateTime dtTime)
    {
        // Adding 999 ms rounds any time with 1 ms or more up: 10:00:00.001 becomes 10:00:01. Ticks
        // below one millisecond are not rounded up.
        dtTime = dtTime.AddMilliseconds(999);
        return RoundTimeToSecond(dtTime);
    }


    /// <summary>
    /// Returns a path to use for temporary files.
    /// </summary>
    public static string TempPath
    {
        get
        {
            if (s_sTempPath == null)
            {
                // GetTempPath already ends in a separator, so the result contains a doubled
                // backslash before the name.
                s_sTempPath = Path.GetTempPath() + "\\" + EntryAssemblyName;
            }

            return s_sTempPath;
        }
    }


    /// <summary>
    /// Returns the name of the entry assembly.
    /// </summary>
    public static string EntryAssemblyName
    {
        get
        {
            // GetEntryAssembly can be null when hosted from unmanaged code, and this line then
            // throws.
            return Assembly.GetEntryAssembly().GetName().Name;
        }
    }

    /// <summary>
    /// Compare two arrays deep (i.e. values and not references) using the
    /// IComparable interface.
    /// </summary>
    /// <typeparam name="T">Data type inplementing IComparable.</typeparam>
    /// <param name="aArray1">Array 1.</param>
    /// <param name="aArray2">Array 2.</param>
    /// <returns>0 if both arrays are equal, non-0 otherwise.</returns>
    public static int ArrayCompareDeep<T>(T[] aArray1, T[] aArray2)
        where T : IComparable
    {
        return ArrayCompareDeep(aArray1, aArray2, false);
    }

    /// <summary>
    /// Compare two arrays deep (i.e. values and not references) using the
    /// IComparable interface.
    /// </summary>
    /// <typeparam name="T">Data type inplementing IComparable.</typeparam>
    /// <param name="aArray1">Array 1.</param>
    /// <param name="aArray2">Array 2.</param>
    /// <param name="bAllowNull">Flag indicating wether null arrays are allowed.</param>
    /// <returns>0 if both arrays are equal, non-0 otherwise.</returns>
    public static int ArrayCompareDeep<T>(T[] aArray1, T[] aArray2, bool bAllowNull)
        where T : IComparable
    {
        if (bAllowNull)
        {
            if (aArray1 == null && aArray2 == null) return 0;
            // With one array null the result is -1 in both directions, so it is not a consistent
            // sort order.
            if (aArray1 == null || aArray2 == null) return -1;
        }
        else
        {
            if (aArray1 == null) throw new ArgumentNullException("aArray1");
            if (aArray2 == null) throw new ArgumentNullException("aArray2");
        }

        if (aArray1.Length != aArray2.Length)
        {
            // Arrays of different lengths are ordered by length before content.
            return aArray1.Length - aArray2.Length;
        }

        for (int i = 0; i < aArray1.Length; i++)
        {
            // A null element is treated as less than any non-null one; two nulls are equal.
            if (aArray1[i] != null)
            {
                int nCmp = aArray1[i].CompareTo(aArray2[i]);
                if (nCmp != 0)
                {
                    return nCmp;
                }
            }
            else if (aArray2[i] != null)
            {
                return -1;
            }
        }

        return 0;
    }
}
