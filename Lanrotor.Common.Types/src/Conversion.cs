using System;
using System.Globalization;

namespace Lanrotor.Common.Types;

[Serializable]
internal class Conversion
{
    /// <summary>
    /// Reads the hex text that Variant.AsString gives for Octets, two digits per byte.
    /// </summary>
    internal static byte[] ConvertStringToByteArray(string valueAsString) => Convert.FromHexString(valueAsString);

    internal static long StringToEnum(Type t, string valueAsString)
    {
        try
        {
            object obj = Enum.Parse(t, valueAsString);
            return obj is IConvertible ? ((IConvertible)obj).ToInt64(CultureInfo.InvariantCulture) : 0L;
        }
        catch (Exception)
        {
            // Null, unknown names, non-enum types and ulong values above long.MaxValue all give 0.
            return 0L;
        }
    }
}
