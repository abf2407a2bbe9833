namespace Lanrotor.Common.Timing
{
    /// <summary>
    /// Video frame rate; the values index the period tables of <see cref="PreciseTimePredict"/>.
    /// </summary>
    public enum Frequency
    {
        Hz50 = 0,
        Hz60 = 1
    }
}
