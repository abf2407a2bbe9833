using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace vsmPanel.Base
{
    /// <summary>
    /// Base class of all class that controls GUI.
    /// </summary>
    public class BaseObject : ObservableObject
    {
        private static long s_nextObjectId;

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseObject()
        {
            // Interlocked keeps IDs unique when objects are built on several threads; the first
            // object gets 1.
            LocalObjectId = Interlocked.Increment(ref s_nextObjectId);
        }

        /// <summary>
        /// Retreive an unique ID for local process.
        /// </summary>
        public long LocalObjectId { get; }

        /// <summary>
        /// Gets the RSN of the object.
        /// </summary>
        public ulong Rsn { get; protected set; }

        /// <summary>
        /// Gets the index of the object.
        /// </summary>
        public int Index { get; protected set; }
    }
}
