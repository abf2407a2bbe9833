/*
 * Bit flags for a signal binding; Both, Intermediate and All equal 3.
 */
namespace vsmPanel.Data;

[Flags]
public enum BoundSignalType
{
    Unknown = 0x00,
    Source  = 0x01,
    Target  = 0x02,
    Both    = Source | Target,
    Intermediate = Both,
    All     = Source | Target,
}
