using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using Lanrotor.Common.Validation;

namespace vsmPanel
{
    /// <summary>
    /// Consists exclusively of utility methods.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Create an instance of a class if null.
        /// </summary>
        /// <typeparam name="T">The type of the object to change.</typeparam>
        /// <param name="obj">The object reference to change.</param>
        /// <param name="args">The arguments to the contstructor of the class.</param>
        /// <returns>The newly created instance.</returns>
        public static T CreateIfNull<T>(ref T obj, params object[] args) where T : class
        {
            // Only a null reference is replaced; an existing instance is returned unchanged and
            // args are ignored.
            if (obj == null)
            {
                // Activator picks the constructor matching args at run time, so a mismatch fails
                // here rather than at compile time.
                obj = (T)Activator.CreateInstance(typeof(T), args);
            }

            return obj;
        }

        /// <summary>
        /// Create an instance of a class if null.
        /// </summary>
        /// <typeparam name="T">The type of the object to change.</typeparam>
        /// <param name="obj">The object reference to change.</param>
        /// <param name="args">The arguments to the contstructor of the class.</param>
        /// <returns>true if an instance if created.</returns>
        public static bool CreateIfNullBool<T>(ref T obj, params object[] args) where T : class
        {
            // Returns whether the reference was filled, letting callers run one-time setup only on
            // first creation.
            if (obj == null)
            {
                obj = (T)Activator.CreateInstance(typeof(T), args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Indicates whether the first value is great than or close to the second value.
        /// </summary>
        /// <param name="value1">The first value to compare.</param>
        /// <param name="value2">The second value to compare.</param>
        /// <returns>true if the first value is great than or close to the second value; otherwise false.</returns>
        public static bool GreaterThanOrClose(double value1, double value2)
        {
            // Written as !(a <= b) so a NaN argument counts as greater; AreClose then only widens
            // the result for near-equal values.
            return !(value1 <= value2) || Utility.AreClose(value1, value2);
        }

        /// <summary>
        /// Indicates whether the two specified values are close.
        /// </summary>
        /// <param name="value1">The first value to compare.</param>
        /// <param name="value2">The second value to compare.</param>
        /// <returns>true if the values are close each other; otherwise false.</returns>
        public static bool AreClose(double value1, double value2)
        {
            // Exact equality short-circuits infinities, which would otherwise make the tolerance
            // infinite and the subtraction NaN.
            if (value1 == value2)
            {
                return true;
            }
            // Tolerance scales with magnitude: machine epsilon times (|a| + |b| + 10), so for 1.0
            // and 1.0 it is about 2.7e-15 and never drops to zero near 0.
            double ulp = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 2.2204460492503131E-16;
            double difference = value1 - value2;
            return -ulp < difference && ulp > difference;
        }

        /// <summary>
        /// Indicates whether the first value is less thanor close to the second value.
        /// </summary>
        /// <param name="value1">The first value to compare.</param>
        /// <param name="value2">The second value to compare.</param>
        /// <returns>true if the first value is less than or close to the second value; otherwise false.</returns>
        public static bool LessThanOrClose(double value1, double value2)
        {
            // Same NaN rule as GreaterThanOrClose: !(a >= b) is true when either value is NaN.
            return !(value1 >= value2) || Utility.AreClose(value1, value2);
        }

        /// <summary>
        /// Loads a stream for the assembly with the specified resource ID.
        /// </summary>
        /// <param name="assembly">The assembly where a resource is to be loaded.</param>
        /// <param name="resourceId">The ID of the resource to load.</param>
        /// <returns>The Stream instance for the resource.</returns>
        public static Stream LoadResourceStream(Assembly assembly, string resourceId)
        {
            // Compiled resources live in the "<module name>.g" resource set, so "App.dll" gives
            // "App.g".
            ResourceManager manager = new ResourceManager(Path.GetFileNameWithoutExtension(
                assembly.ManifestModule.Name) + ".g", assembly);
            // Keys in that set are lower-case with forward slashes, so the ID is normalised first;
            // a missing or non-stream resource yields null.
            return manager.GetObject(resourceId.ToLower().Replace('\\', '/')) as Stream;
        }

        /// <summary>
        /// Gets the local computer's IP address.
        /// </summary>
        /// <returns>The IPHostEntry of the local computer.</returns>
        public static IPHostEntry GetLocalAddress()
        {
            // Find host by name
            IPHostEntry entry = null;
            // Name resolution failures are swallowed, so callers must handle a null result.
            try
            {
                entry = Dns.GetHostEntry(Dns.GetHostName());
            }
            catch (Exception)
            {
            }
            return entry;
        }

        /// <summary>
        /// Marks the start of measuring method execution time. Has no effect.
        /// </summary>
        [Conditional("DEBUG")]
        public static void StartStopwatch()
        {
        }

        /// <summary>
        /// Marks the end of measuring method execution time. Has no effect.
        /// </summary>
        /// <param name="category">The category to display method execution time.</param>
        [Conditional("DEBUG")]
        public static void EndStopwatch(string category)
        {
        }

        /// <summary>
        /// Marks the end of measuring method execution time. Has no effect.
        /// </summary>
        /// <param name="millisecondsProcessor">The processor of the measured milliseconds.</param>
        [Conditional("DEBUG")]
        public static void EndStopwatch(Action<long> millisecondsProcessor)
        {
        }

        /// <summary>
        /// Converts given value to its string representations.
        /// </summary>
        /// <typeparam name="T">The type of the value to convert.</typeparam>
        /// <param name="value">The value to convert.</param>
        /// <returns>converted string or null if it can not be converted.</returns>
        public static string ConvertToString<T>(T value)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null && converter.CanConvertTo(typeof(string)))
            {
                // Uses invariant culture so the text round-trips through ConvertFromString on any
                // locale.
                return converter.ConvertToInvariantString(value);
            }
            return null;
        }

        /// <summary>
        /// Converts to its origin from its string representation.
        /// </summary>
        /// <typeparam name="T">The type of the value to convert.</typeparam>
        /// <param name="str">The string to convert.</param>
        /// <returns>converted value or null if it can not be converted.</returns>
        public static T ConvertFromString<T>(string str)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null && converter.CanConvertFrom(typeof(string)))
            {
                // Throws if the converter rejects the text; the null/default result applies only
                // when no string conversion exists.
                return (T)converter.ConvertFromInvariantString(str);
            }
            return default(T);
        }

        /// <summary>
        /// Copies the properties from a source object to a target object.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="target">The target object.</param>
        public static void PropertywiseCopy(object source, object target)
        {
            Contract.ArgumentNotNull(source, "source");
            Contract.ArgumentNotNull(target, "target");

            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance;
            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            var targetProperties = targetType.GetProperties(bindingFlags)
                .Where(property => property.CanRead && property.CanWrite);


            // When the source is the target type or derives from it, every target property also
            // exists on the source and can be read directly.
            if (targetType == sourceType || sourceType.IsSubclassOf(targetType))
            {
                foreach (var targetProperty in targetProperties)
                {
                    var value = targetProperty.GetValue(source, null);
                    targetProperty.SetValue(target, value, null);
                }
            }
            else
            {
                // Otherwise properties are matched by name and copied only when the source type is
                // assignable to the target type; others are left untouched.
                var match =
                    from targetProperty in targetProperties
                    let sourceProperty = sourceType.GetProperty(targetProperty.Name, bindingFlags)
                    where sourceProperty != null
                    where targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType)
                    select new { Source = sourceProperty, Target = targetProperty };

                foreach (var tuple in match)
                {
                    var value = tuple.Source.GetValue(source, null);
                    tuple.Target.SetValue(target, value, null);
                }
            }
        }

        /// <summary>
        /// Copies the stream from a source object to a target object.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="target">The target object.</param>
        public static int StreamCopy(Stream source, Stream target)
        {
            Contract.ArgumentNotNull(source, "source");
            Contract.ArgumentNotNull(target, "target");

            Contract.Argument(source.CanRead, "source is not readable");
            Contract.Argument(target.CanWrite, "target is not writeable");

            // 16 KB buffer; copying stops at the first read returning 0.
            byte[] buf = new byte[16 * 1024];
            int size = 0;
            int len = 0;
            while ((len = source.Read(buf, 0, buf.Length)) > 0)
            {
                target.Write(buf, 0, len);
                // The running total is an int, so streams over 2 GB overflow the returned count.
                size += len;
            }
            return size;
        }
    }
}
