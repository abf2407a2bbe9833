/*
 * Four distinct conflict-handling codes, numbered 1 to 4, none zero.
 */
namespace vsmPanel.Data;

public enum ConflictAction
{
    Override = 0x1,
    Reject = 0x2,
    Wait = 0x3,
    Manual = 0x4,
}
