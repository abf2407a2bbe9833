/*
 * Values 0 to 3; Mono and Combined both equal None, and Stereo equals Both.
 */
namespace vsmPanel.Data.Ppm;

public enum LogicStereoType
{
    None,
    Both,
    Left,
    Right,
    Mono = None,
    Combined = None,
    Stereo = Both
}
