/*
 * Bit flags for the stages of a scheduled event, combinable with bitwise OR.
 */
namespace vsmPanel.Data;

[Flags]
public enum EventStage
{
    Invalid = 0x0,
    Preroll = 0x1,
    Begin = 0x2,
    End = 0x4,
    Release = 0x8,
    
    All = Preroll | Begin | End | Release,

    // the names the schedule views use for the same stages
    None = Invalid,
    PrerollCommands = Preroll,
    BeginCommands = Begin,
    EndCommands = End,
    ReleaseCommands = Release,
    Start = Begin,
    Stop = End,
    Postroll = Release,
    /// <summary>
    /// Early and Late reuse the End and Release bits, so they cannot be told apart from those
    /// stages.
    /// </summary>
    Early = End,
    Late = Release,
    /// <summary>
    /// PlayToEnd sets two bits (value 6), so test it with masks or HasFlag rather than equality
    /// against a single stage.
    /// </summary>
    PlayToEnd = Begin | End,
    PrerollToRelease = Preroll | Release,
}
