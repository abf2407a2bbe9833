using System;

namespace vsmPanel.Base
{
    public static class Lazy
    {
        /// <summary>
        /// Create lazy instance.
        /// </summary>
        /// <typeparam name="T">The type of the object to lazy initialize.</typeparam>
        /// <param name="binder">To bind construction.</param>
        public static Lazy<T> Let<T>(Func<T> binder)
        {
            return new Lazy<T>(binder);
        }

        /// <summary>
        /// Invokes the action with the value if it has already been created.
        /// </summary>
        /// <typeparam name="T">The type of the object to lazy initialize.</typeparam>
        public static void For<T>(this Lazy<T> lazy, Action<T> action)
        {
            // Does nothing if the value was never requested, so this never triggers construction.
            if (lazy.IsValueCreated)
            {
                action(lazy.Value);
            }
        }
    }
}
