/*
 * End-action codes; zero is Undefined, and Blind, NoChange, KeepUnchanged are aliases.
 */
namespace vsmPanel.Data;

public enum EndAction
{
    Mute = 0x1,
    MuteOrDefault = 0x2,
    LeaveUnchanged = 0x3,
    Immediate = 0x4,
    Undefined = 0x0,
    Blind = Mute,
    NoChange = LeaveUnchanged,
    KeepUnchanged = LeaveUnchanged,
}
