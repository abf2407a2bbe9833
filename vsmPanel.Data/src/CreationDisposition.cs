/*
 * Eight disposition codes, 1 to 8; Create, Update and Remove alias earlier values.
 */
namespace vsmPanel.Data;

public enum CreationDisposition
{
    Existing = 0x1,
    New = 0x2,
    Delete = 0x3,
    Replace = 0x4,
    Cancel = 0x5,
    Past = 0x6,
    ResetReport = 0x7,
    Modify = 0x8,
    Create = New,
    Update = Existing,
    Remove = Delete,
}
