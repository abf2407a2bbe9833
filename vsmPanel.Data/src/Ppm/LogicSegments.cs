/*
 * Implicit values 0 to 3; Automatic, Segments26 and Segments53 alias earlier members.
 */
namespace vsmPanel.Data.Ppm;

public enum LogicSegments
{
    None,
    _26,
    _53,
    Continuous,
    Automatic = None,
    Segments26 = _26,
    Segments53 = _53
}
