/*
 * Decides exact equality of two Variants: their VariantTypes must match, and then their values,
 * read back through the As* methods, must match under each type's own test. Variant's Equals
 * overloads and the IEqualityComparer members use this.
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
    public partial class VariantEqualityComparer : IEqualityComparer<Variant>
    {
        /// <summary>
        /// 渡された変数型の比較を行います。
        /// 変数型はあわせて比較されます
        /// </summary>
        public static bool Equals(Variant x, Variant y)
        {
            if (x.Type == y.Type)
            {
                switch (x.Type)
                {
                    case VariantType.Int32:
                        return x.AsInt32() == y.AsInt32();
                    case VariantType.Int64:
                        return x.AsInt64() == y.AsInt64();
                    case VariantType.Single:
                        // Floats compare with ==, so NaN is unequal even to itself, while 0.0 and
                        // -0.0 are equal.
                        return x.AsSingle() == y.AsSingle();
                    case VariantType.Double:
                        return x.AsDouble() == y.AsDouble();
                    case VariantType.Bool:
                        return x.AsBool() == y.AsBool();
                    case VariantType.String:
                        var xStr = x.AsString();
                        var yStr = y.AsString();
                        // string.Equals is ordinal and case-sensitive, so "a" and "A" differ here.
                        return string.Equals(xStr, yStr);
                    case VariantType.Octets:
                        var xBuf = x.AsOctets();
                        var yBuf = y.AsOctets();
                        // Equal only when both arrays have the same length and the same bytes.
                        return Microsoft.FSharp.Collections.SeqModule.CompareWith(Microsoft.FSharp.Core.FuncConvert.FromFunc<byte, byte, int>((i1, i2) => i1 - i2), xBuf, yBuf) == 0;
                    case VariantType.Void:
                        return true;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        bool IEqualityComparer<Variant>.Equals(Variant x, Variant y) => Equals(x, y);

        /// <summary>
        /// Delegates to Variant.GetHashCode, which gives equal values the same hash.
        /// </summary>
        int IEqualityComparer<Variant>.GetHashCode(Variant obj) => obj.GetHashCode();
    }
}
#pragma warning restore 618
