using System;

namespace vsmPanel.Data
{
    /// <summary>
    /// Structure containing the index of a node, its <see cref="ScheduledOccurrence"/> object and its <see cref="ScheduledModifiedNode"/> (if it has one).
    /// </summary>
    public struct ScheduledNodeDescriptor
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ScheduledNodeDescriptor"/>.
        /// </summary>
        /// <param name="index">The index of the node.</param>
        /// <param name="occurrence">The <see cref="ScheduledOccurrence"/> for a node. If this value is null the instance is considered empty.</param>
        /// <param name="modified">A <see cref="ScheduledModifiedNode"/> struct if the node has modified begin or end times.</param>
        /// <param name="originalBegin">The original begin time.</param>
        public ScheduledNodeDescriptor(int index, ScheduledOccurrence occurrence, ScheduledModifiedNode modified, DateTime originalBegin = default(DateTime))
        {
            // As a struct this is copied on assignment, so setting a property on a copy leaves the
            // stored descriptor unchanged.
            Index = index;
            Occurrence = occurrence;
            ModifiedNode = modified;
            // Defaults to DateTime.MinValue when no original begin is passed, which callers cannot
            // tell apart from a real MinValue time.
            ModifiedNodeOriginalBegin = originalBegin;
        }

        /// <summary>
        /// Gets a value indicating if the descriptor is empty.
        /// </summary>
        public bool IsEmpty
        {
            // Only the occurrence decides emptiness; a default instance has a null occurrence and
            // index 0, so check IsEmpty before trusting Index.
            get{return Occurrence == null;}
        }

        /// <summary>
        /// Gets the index of the node.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the occurrence.
        /// </summary>
        public ScheduledOccurrence Occurrence
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the modified node.
        /// </summary>
        public ScheduledModifiedNode ModifiedNode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the original begin time of the node.
        /// </summary>
        public DateTime ModifiedNodeOriginalBegin
        {
            get;
            set;
        }
    }
}
