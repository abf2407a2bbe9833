/*
 * Formats a ulong as unpadded uppercase hex: 255 gives FF.
 */
namespace vsmPanel
{
  public static class BaseExtensions
  {
    public static string ToRsnString(this ulong value) => value.ToString("X");
  }
}
