using System;

namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// Checks of arguments and state. Each check throws when its condition fails and does nothing
    /// otherwise.
    /// </summary>
    public static class Contract
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is null.
        /// </summary>
        public static void ArgumentNotNull<T>(T value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> for <paramref name="paramName"/> when
        /// <paramref name="condition"/> is false.
        /// </summary>
        public static void Argument(bool condition, string paramName)
        {
            if (!condition)
            {
                throw new ArgumentException(null, paramName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> with <paramref name="message"/> when
        /// <paramref name="condition"/> is false.
        /// </summary>
        public static void Argument(bool condition, string paramName, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message, paramName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> unless
        /// <paramref name="minimum"/> &lt;= <paramref name="value"/> &lt;= <paramref name="maximum"/>.
        /// </summary>
        public static void ArgumentWithinRange<T>(T value, T minimum, T maximum, string paramName)
            where T : IComparable<T>
        {
            if (value.CompareTo(minimum) < 0 || value.CompareTo(maximum) > 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, $"Must be between {minimum} and {maximum}.");
            }
        }

        /// <summary>
        /// Throws the exception made by <paramref name="exception"/> when
        /// <paramref name="condition"/> is false.
        /// </summary>
        public static void IsTrue<TException>(bool condition, Func<TException> exception)
            where TException : Exception
        {
            if (!condition)
            {
                throw exception();
            }
        }

        /// <summary>
        /// Throws the exception made by <paramref name="exception"/> when
        /// <paramref name="condition"/> is true.
        /// </summary>
        public static void IsFalse<TException>(bool condition, Func<TException> exception)
            where TException : Exception
        {
            if (condition)
            {
                throw exception();
            }
        }

        /// <summary>
        /// Throws the exception made by <paramref name="exception"/> when
        /// <paramref name="value"/> is null.
        /// </summary>
        public static void NotNull<TException>(object value, Func<TException> exception)
            where TException : Exception
        {
            if (value == null)
            {
                throw exception();
            }
        }

        /// <summary>
        /// Throws <see cref="ObjectDisposedException"/> naming the type of
        /// <paramref name="instance"/> when <paramref name="disposed"/> is true.
        /// </summary>
        public static void NotDisposed(bool disposed, object instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(instance.GetType().FullName);
            }
        }
    }
}
