/*
 * Two begin-action codes, Normal as 1 and Protect as 2.
 */
namespace vsmPanel.Data;

public enum BeginAction
{
    Normal = 0x1,
    Protect = 0x2,
}
