/*
 * Holds a Variant as its AsString text plus its VariantType, and rebuilds a Variant by parsing
 * that text according to the stored type. Create(Variant) captures both from a live value.
 * ToVariant switches on the type and gives zero for numeric text that fails to parse. Single and
 * Double are written by AsString and read back here with the invariant culture, so the text does
 * not depend on the thread culture.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

#pragma warning disable 618
namespace Lanrotor.Common.Types
{
    /// <summary>
    /// MetaDataクラスのシリアライザで使用されます。
    /// </summary>
    [Serializable]
    [DataContract]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VariantContract
    {
        internal string _valueAsString = null;
        /// <summary>
        /// ToVariant switches on this; it keeps the enum's default value until Create sets it.
        /// </summary>
        internal VariantType _valueType;

        /// <summary>
        /// 値の文字列表現(Variant.AsStringの形式)
        /// </summary>
        public string ValueAsString => _valueAsString;

        /// <summary>
        /// 文字列表現と変数型から作成します。
        /// </summary>
        public static VariantContract Create(string valueAsString, VariantType valueType)
        {
            return new VariantContract { _valueAsString = valueAsString, _valueType = valueType };
        }

        /// <summary>
        /// Variantから作成します。ToVariantで同じ型と値に戻ります。
        /// </summary>
        public static VariantContract Create(Variant value)
        {
            return Create(value.AsString(), value.Type);
        }

        /// <summary>
        /// Variant変数型に変換します。
        /// </summary>
        public Variant ToVariant()
        {
            switch (_valueType)
            {
                case VariantType.Int32:
                    var int32 = 0;
                    // int.TryParse uses the current culture, as does the integer formatting in
                    // AsString; text that does not parse gives 0.
                    if (int.TryParse(_valueAsString, out int32))
                    {
                        return new Variant(int32);
                    }
                    else
                    {
                        return new Variant(0);
                    }
                case VariantType.Int64:
                    var int64 = 0L;
                    if (long.TryParse(_valueAsString, out int64))
                    {
                        return new Variant(int64);
                    }
                    else
                    {
                        return new Variant(0L);
                    }
                case VariantType.Single:
                    var sng = 0.0f;
                    // NumberStyles.Number allows a sign, a decimal point, thousands separators and
                    // surrounding whitespace but no exponent; text it rejects yields 0.
                    if (float.TryParse(_valueAsString,
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out sng))
                    {
                        return new Variant(sng);
                    }
                    else
                    {
                        return new Variant(0.0f);
                    }

                case VariantType.Double:
                    var dbl = 0.0d;
                    if (double.TryParse(_valueAsString,
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out dbl))
                    {
                        return new Variant(dbl);
                    }
                    else
                    {
                        return new Variant(0.0d);
                    }
                case VariantType.Bool:
                    // Only "0" and "false", in any case, give false; anything else, including ""
                    // or "no", gives true, which is looser than Variant.AsBool's rule for String
                    // values.
                    var lwr = _valueAsString.ToLower();
                    //stringがfalse or 0 ならFALSE,それ以外はTRUE
                    if (lwr == "0" || lwr == "false")
                        return new Variant(false);
                    else
                        return new Variant(true);
                case VariantType.String:
                    return new Variant(_valueAsString);
                case VariantType.Octets:
                    return new Variant(Conversion.ConvertStringToByteArray(_valueAsString));
                case VariantType.Void:
                    return new Variant(VariantUnion.NewVoid(null));
                default:
                    return new Variant(VariantUnion.NewVoid(null));
            }
        }
    }
}
#pragma warning restore 618
