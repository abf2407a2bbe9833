/*
 * Two value kinds: Db is 0, the default, and Scaled is 1.
 */
namespace vsmPanel.Data;

public enum PpmValueKind
{
    Db     = 0x0,
    Scaled = 0x1,
}
