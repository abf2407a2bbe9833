namespace Lanrotor.Common.Timing
{
    /// <summary>
    /// How <see cref="PreciseTimePredict.GetPreferredSwitchTimeAuto"/> aligns to a frame.
    /// </summary>
    public enum PredictMode
    {
        /// <summary>
        /// Always the next frame boundary after now plus the delay.
        /// </summary>
        Default,

        /// <summary>
        /// The boundary at or before now plus the delay, but not before now.
        /// </summary>
        Exact
    }
}
