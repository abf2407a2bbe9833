/*
 * Eight codes, 0 to 7; the trailing names are aliases, and Dit equals Digital.
 */
namespace vsmPanel.Data.Ppm;

public enum LogicType
{
    None,
    AES,
    BBC,
    CBC,
    Digital,
    DIN,
    Nordic,
    VU,
    Aes = AES,
    Bbc = BBC,
    Cbc = CBC,
    Din = DIN,
    Dit = Digital
}
