/*
 * Repeat modes 0 to 6; None aliases Once and TimeInterval aliases Interval.
 */
namespace vsmPanel.Data;

public enum RepeatMode
{
    Once = 0,
    Interval = 1,
    Daily = 2,
    Weekly = 3,
    Monthly = 4,
    Yearly = 5,
    Calendar = 6,
    None = Once,
    TimeInterval = Interval,
}
