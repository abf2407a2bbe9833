/*
 * Magic markers that open the main header and the extended header.
 */
namespace pFLLib
{
  internal class EncodingParameters
  {
    public static readonly string HeaderMagicChars = "*pFL";
    public static readonly string ExtendedHeaderMagicChars = "xpFL";
  }
}
