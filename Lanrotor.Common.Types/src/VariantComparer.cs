/*
 * Orders Variants by VariantType first and then, within one type, by value. Values of different
 * types compare by the difference of their enum values, so an Int32 and a String always sort the
 * same way whatever they hold. Within a type, values are read back through the As* methods and
 * compared with CompareTo, byte by byte for Octets, or as 1 and 0 for Bool.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 618
namespace Lanrotor.Common.Types
{
    /// <summary>
    /// 渡された変数型の比較を行います。
    /// 変数型はあわせて比較されます
    /// </summary>
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class VariantComparer : IComparer<Variant>
    {
        /// <summary>
        /// 渡された変数型の比較を行います。
        /// 変数型はあわせて比較されます
        /// </summary>
        public static int Compare(Variant x, Variant y)
        {
            if (x.Type == y.Type)
            {
                switch (x.Type)
                {
                    case VariantType.Int32:
                        // Compares the values directly, so far-apart values such as int.MinValue
                        // and int.MaxValue keep their order.
                        return x.AsInt32().CompareTo(y.AsInt32());
                    case VariantType.Int64:
                        return x.AsInt64().CompareTo(y.AsInt64());
                    case VariantType.Single:
                        // CompareTo orders NaN before all other values, so comparing NaN values
                        // does not throw.
                        return x.AsSingle().CompareTo(y.AsSingle());
                    case VariantType.Double:
                        return x.AsDouble().CompareTo(y.AsDouble());
                    case VariantType.Bool:
                        var xInt = (x.AsBool() == true) ? 1 : 0;
                        var yInt = (y.AsBool() == true) ? 1 : 0;
                        // True sorts after false: true against false gives 1.
                        return xInt - yInt;
                    case VariantType.String:
                        var xStr = x.AsString();
                        var yStr = y.AsString();
                        // string.CompareTo is culture-sensitive and uses the current culture,
                        // unlike the ordinal check in VariantEqualityComparer.
                        return xStr.CompareTo(yStr);
                    case VariantType.Octets:
                        var xBuf = x.AsOctets();
                        var yBuf = y.AsOctets();
                        // Compares byte by byte and returns the first difference, e.g. {1, 2}
                        // against {1, 5} gives -3; when one array is a prefix of the other, the
                        // shorter sorts first.
                        return Microsoft.FSharp.Collections.SeqModule.CompareWith(Microsoft.FSharp.Core.FuncConvert.FromFunc<byte, byte, int>((i1, i2) => i1 - i2), xBuf, yBuf);
                    // All Void values compare equal.
                    case VariantType.Void:
                        return 0;
                    default:
                        return x.Type - y.Type;
                }
            }
            else
            {
                // 型が違う場合は`Type`の定義順に優劣をつける
                return x.Type - y.Type;
            }
        }

        int IComparer<Variant>.Compare(Variant x, Variant y) => Compare(x, y);
    }
}
#pragma warning restore 618
