using System;

namespace Lanrotor.Common.Extensions
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Invokes the handler when it has subscribers; does nothing when it is null.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e)
        {
            handler?.Invoke(sender, e);
        }
    }
}
