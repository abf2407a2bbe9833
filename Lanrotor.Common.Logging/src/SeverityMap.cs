using System.Collections.Generic;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Represents a map of severity states.
    /// </summary>
    public sealed class SeverityMap : IReadOnlySeverityMap
    {
        #region Static fileds and constants
        /// <summary>
        /// The order of this array sets the order in which Parse yields severities.
        /// </summary>
        private static readonly Severity[] s_severities = new[]
        {
            Severity.Debug,
            Severity.Error,
            Severity.Informational,
            Severity.Notice, Severity.Warning
        };

        /// <summary>
        /// Mask of all known severities.
        /// </summary>
        internal static readonly int Mask = SeverityToMask(Severity.Debug) | SeverityToMask(Severity.Error)
                                            | SeverityToMask(Severity.Informational)
                                            | SeverityToMask(Severity.Notice)
                                            | SeverityToMask(Severity.Warning);

        /// <summary>
        /// Severity map with all severities off.
        /// </summary>
        public static readonly IReadOnlySeverityMap Disabled = new SeverityMap(0);
        
        /// <summary>
        /// Severity map with all severities enabled.
        /// </summary>
        public static readonly IReadOnlySeverityMap Enabled = new SeverityMap(Mask);
        #endregion

        #region Constructors
        /// <summary>
        /// Creates instance of the class <see cref="SeverityMap"/> type.
        /// </summary>
        /// <param name="state">Initial map state.</param>
        public SeverityMap(long state)
        {
            // The long state is cut to int, and any bit outside the known severities is cleared.
            // For example, all bits set yield exactly Mask.
            this._flags = (int)state & SeverityMap.Mask;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets state of flags mask.
        /// </summary>
        public int State => this._flags;
        #endregion

        #region Private fields
        private int _flags;
        #endregion

        #region Methods
        /// <summary>
        /// Get severity state.
        /// </summary>
        /// <param name="severity">Severity to get state of.</param>
        /// <returns>
        /// The severity state.
        /// </returns>
        public bool GetState(Severity severity)
        {
            // Each severity is bit 1 shifted by its enum value, so enum values must stay below 31
            // for the shift to give distinct bits.
            return (SeverityToMask(severity) & this._flags) != 0;
        }

        /// <summary>
        /// Sets severity state.
        /// </summary>
        /// <param name="severity">Severity to set.</param>
        /// <param name="enable">Disable or enable.</param>
        public void SetState(Severity severity, bool enable)
        {
            if (enable)
            {
                this._flags |= SeverityToMask(severity);
            }
            else
            {
                this._flags &= ~SeverityToMask(severity);
            }
        }

        /// <summary>
        /// Enumerates severities applied to the severity map.
        /// </summary>
        /// <param name="state">Severity state.</param>
        /// <returns>
        /// Enumeration of logical status presented at the state state.
        /// </returns>
        public static IEnumerable<Severity> Parse(int state)
        {
            // Bits for severities not in the list are never yielded.
            foreach (var severity in s_severities)
            {
                if ((state & SeverityToMask(severity)) != 0)
                {
                    yield return severity;
                }
            }
        }
        #endregion

        #region Internal methods
        internal void SetState(int flags)
        {
            // Unknown bits are dropped here as well, so State never holds anything outside Mask.
            this._flags = flags & SeverityMap.Mask;
        }
        #endregion

        #region Private region
        private static int SeverityToMask(Severity severity)
        {
            return 1 << (int)severity;
        }
        #endregion

        #region Explicit implementation of IReadOnlySeverityMap interface
        int IReadOnlySeverityMap.State => this.State;

        bool IReadOnlySeverityMap.GetState(Severity severity) => this.GetState(severity);
        #endregion
    }
}
