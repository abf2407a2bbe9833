using System;

namespace vsmPanel.Data
{
    /// <summary>
    /// Structure to hold the modified begin or end time of a node.
    /// </summary>
    public struct ScheduledModifiedNode 
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ScheduledModifiedNode"/>.
        /// </summary>
        /// <param name="begin">The modified begin time to use.</param>
        /// <param name="end">The modified end time to use.</param>
        public ScheduledModifiedNode(DateTime begin, DateTime end)
        {
            // IsDisabled starts false, so a node built here uses its modified begin and end until
            // a caller disables it.
            Begin = begin;
            End = end;
            IsDisabled = false;
        }

        /// <summary>
        /// <see cref="DateTime"/> structure containing the modified begin time.
        /// </summary>
        public DateTime Begin
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="DateTime"/> structure containing the modified end time.
        /// </summary>
        public DateTime End
        {
            get;
            set;
        }

        /// <summary>
        /// Value indicating if the modified begin or end time should be used.
        /// </summary>
        public bool IsDisabled
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Uses the current culture's default DateTime format, so the text is for display and
            // logs, not for parsing.
            return "ModifiedNode: " + Begin.ToString() + " - " + End.ToString();
        }
    }
}
