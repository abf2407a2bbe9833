/*
 * Wraps one tagged VariantUnion value (Bool, Int32, Int64, Single, Double, String, Octets or Void)
 * and converts it on demand to a bool, a number, a string or bytes through the As* methods. Each
 * As* method switches on the union's tag, casts to the matching case and converts its item; for
 * Void it gives false, zero, an empty string or an empty array. Equality, hashing and ordering go
 * to VariantEqualityComparer, the tag-based GetHashCode and VariantComparer, and those read values
 * back through Type and the As* methods. The arithmetic operators take the result type from one
 * operand and convert the other operand to it.
 */
using System;
using System.Text;
#pragma warning disable 618
namespace Lanrotor.Common.Types
{
    /// <summary>
    /// レイテンジーの高いユニバーサル型です。
    /// 通信などで使用する汎用的な型として使用します。
    /// </summary>
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class Variant : IComparable<Variant>, IEquatable<Variant>
    {
        /// <summary>
        /// Every member that switches on the tag reads this field, so a Variant built from a null
        /// union throws NullReferenceException on first use.
        /// </summary>
        internal VariantUnion union = null;

        /// <summary>
        /// Keeps the given union case as it is; used with VariantUnion.NewVoid(null) to build Void
        /// values.
        /// </summary>
        public Variant(VariantUnion union) { this.union = union; }
        public Variant(bool value) { union = new VariantUnion.Bool(value); }
        public Variant(int value) { union = new VariantUnion.Int32(value); }
        public Variant(long value) { union = new VariantUnion.Int64(value); }
        public Variant(float value) { union = new VariantUnion.Single(value); }
        public Variant(double value) { union = new VariantUnion.Double(value); }
        public Variant(string value) { union = new VariantUnion.String(value); }
        public Variant(byte[] value) { union = new VariantUnion.Octets(value); }

        /// <summary>
        /// Void(null相当)
        /// </summary>
        public static Variant Void { get { return new Variant(VariantUnion.NewVoid(null)); } }

        /// <summary>
        /// 文字列に変換して返します。
        /// </summary>
        public override string ToString()
        {
            // Void prints as the word "Void" here, while AsString gives an empty string for it, so
            // ToString tells a Void apart from an empty String; every other tag prints the same as
            // AsString.
            VariantUnion u = union;
            if (u.Tag == VariantUnion.Tags.Void)
            {
                return "Void";
            }
            else
            {
                return AsString();
            }
        }

        /// <summary>
        /// Int32, Int64, Single, Double, BoolならTrue
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                var u = union;
                switch (u.Tag)
                {
                    // Bool counts as numeric because AsSingle, AsDouble, AsInt32 and AsInt64 all
                    // map it to 1 or 0.
                    case VariantUnion.Tags.Bool:
                    case VariantUnion.Tags.Int32:
                    case VariantUnion.Tags.Int64:
                    case VariantUnion.Tags.Single:
                    case VariantUnion.Tags.Double:
                        return true;
                    case VariantUnion.Tags.Octets:
                    case VariantUnion.Tags.String:
                    case VariantUnion.Tags.Void:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// 文字列に変換して返します。
        /// </summary>
        public string AsString()
        {
            var u = union;
            switch (u.Tag)
            {
                // Bool yields "True" or "False", which AsBool and VariantContract.ToVariant both
                // accept after lowercasing.
                case VariantUnion.Tags.Bool:
                    return ((VariantUnion.Bool)u).item.ToString();
                case VariantUnion.Tags.String:
                    return ((VariantUnion.String)u).item;
                case VariantUnion.Tags.Int32:
                    return ((VariantUnion.Int32)u).item.ToString();
                case VariantUnion.Tags.Int64:
                    return ((VariantUnion.Int64)u).item.ToString();
                // Single and Double use the invariant culture, so 1.5 gives "1.5" whatever the
                // thread culture; VariantContract parses them back with the same culture.
                case VariantUnion.Tags.Single:
                    return ((VariantUnion.Single)u).item.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case VariantUnion.Tags.Double:
                    return ((VariantUnion.Double)u).item.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Octets become two uppercase hex digits per byte with no separator, e.g. {0x0A,
                // 0xFF} gives "0AFF", and an empty array gives an empty string; a null array
                // throws ArgumentNullException.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    var sb = new StringBuilder();
                    if (buf == null)
                    {
                        throw new System.ArgumentNullException("array");
                    }
                    for (int i = 0; i < buf.Length; i++)
                    {
                        sb.Append(string.Format("{0:X2}", buf[i]));
                    }
                    return sb.ToString();
                case VariantUnion.Tags.Void:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 真偽値に変換して返します。
        /// </summary>
        public bool AsBool()
        {
            var u = union;
            switch (u.Tag)
            {
                case VariantUnion.Tags.Bool:
                    return ((VariantUnion.Bool)u).item;
                // The string is lowercased first, so "TRUE" gives true, while " 1", "2" or "yes"
                // give false.
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    string lwr = str.ToLower();
                    //stringが"true" or "1" ならTRUE、それ以外はFALSEとする。
                    if (lwr == "true" || lwr == "1")
                        return true;
                    else
                        return false;
                // Numeric tags are true for any non-zero value, so both 0.5f and -3 give true.
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return int32 != 0;
                case VariantUnion.Tags.Int64:
                    var int64 = ((VariantUnion.Int64)u).item;
                    return int64 != 0;
                case VariantUnion.Tags.Single:
                    var single = ((VariantUnion.Single)u).item;
                    return single != 0;
                case VariantUnion.Tags.Double:
                    var dbl = ((VariantUnion.Double)u).item;
                    return dbl != 0;
                // Octets are true if any byte is non-zero; the loop stops at the first such byte,
                // and an empty array gives false.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    if (buf == null)
                    {
                        throw new System.ArgumentNullException("array");
                    }
                    bool ret = false;
                    for (int i = 0; !ret && i < buf.Length; i++)
                    {
                        ret = (buf[i] != 0);
                    }
                    return ret;
                case VariantUnion.Tags.Void:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 浮動小数点型に変換して返します。
        /// </summary>
        public float AsSingle()
        {
            var u = union;
            switch (u.Tag)
            {
                case VariantUnion.Tags.Bool:
                    return ((VariantUnion.Bool)u).item ? 1.0f : 0.0f;
                // Int32 and Int64 convert implicitly and can lose precision above 2^24, e.g.
                // 16777217 becomes 16777216f.
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return int32;
                case VariantUnion.Tags.Int64:
                    var int64 = ((VariantUnion.Int64)u).item;
                    return int64;
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    return Lanrotor.Common.StringConverter.ToSingle(str, 0f, System.Globalization.NumberStyles.Number);
                case VariantUnion.Tags.Single:
                    return ((VariantUnion.Single)u).item;
                case VariantUnion.Tags.Double:
                    var dbl = ((VariantUnion.Double)u).item;
                    return (float)dbl;
                // Reads a float from the first four bytes in machine byte order, the same order
                // AsOctets writes for a Single; extra bytes are ignored, and a null array or one
                // shorter than four bytes throws inside BitConverter and gives 0 through the
                // catch.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    try
                    {
                        return BitConverter.ToSingle(buf, 0);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                case VariantUnion.Tags.Void:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 倍精度浮動小数点表示に変換して返します。
        /// </summary>
        public double AsDouble()
        {
            var u = union;
            switch (u.Tag)
            {
                case VariantUnion.Tags.Bool:
                    return ((VariantUnion.Bool)u).item ? 1.0d : 0.0d;
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return int32;
                case VariantUnion.Tags.Int64:
                    var int64 = ((VariantUnion.Int64)u).item;
                    return int64;
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    return Lanrotor.Common.StringConverter.ToDouble(str, 0d, System.Globalization.NumberStyles.Number);
                case VariantUnion.Tags.Single:
                    var single = ((VariantUnion.Single)u).item;
                    return (double)single;
                case VariantUnion.Tags.Double:
                    return ((VariantUnion.Double)u).item;
                // Works like AsSingle but reads eight bytes, so a four-byte Octets value, such as
                // the AsOctets of an Int32, gives 0.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    try
                    {
                        return BitConverter.ToDouble(buf, 0);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                case VariantUnion.Tags.Void:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 符号付整数型(16bit)に変換して返します。
        /// </summary>
        public Int16 AsInt16()
        {
            // Converts through AsInt64, so strings, octets and floats follow the Int64 rules
            // first; the cast then narrows without clamping, so 70000 does not come out as
            // Int16.MaxValue.
            return (Int16)this.AsInt64();
        }

        /// <summary>
        /// 符号付整数型(32bit)に変換して返します。
        /// </summary>
        public Int32 AsInt32()
        {
            var u = union;
            switch (u.Tag)
            {
                case VariantUnion.Tags.Bool:
                    return ((VariantUnion.Bool)u).item ? 1 : 0;
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return int32;
                // Int64 values are narrowed by a cast, and the Single and Double casts below
                // truncate toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
                case VariantUnion.Tags.Int64:
                    var int64 = ((VariantUnion.Int64)u).item;
                    return (int)int64;
                // Int32.TryParse uses its default integer style, so "42" gives 42 but "12.5" or
                // "1e3" give 0 rather than a rounded value.
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    int i = 0;
                    if (Int32.TryParse(str, out i))
                        return i;
                    else
                        return 0;
                case VariantUnion.Tags.Single:
                    var single = ((VariantUnion.Single)u).item;
                    return (int)single;
                case VariantUnion.Tags.Double:
                    var dbl = ((VariantUnion.Double)u).item;
                    return (int)dbl;
                // Reads the first four bytes in machine byte order; a null array or one with fewer
                // than four bytes ends in the catch and gives 0.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    try
                    {
                        i = BitConverter.ToInt32(buf, 0);
                    }
                    catch (Exception)
                    {
                        i = 0;
                    }
                    return i;
                case VariantUnion.Tags.Void:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 符号付整数型(64bit)に変換して返します。
        /// </summary>
        public Int64 AsInt64()
        {
            var u = union;
            switch (u.Tag)
            {
                case VariantUnion.Tags.Bool:
                    return ((VariantUnion.Bool)u).item ? 1L : 0L;
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return int32;
                case VariantUnion.Tags.Int64:
                    return ((VariantUnion.Int64)u).item;
                // Int64.TryParse accepts the full 64-bit range, so "9000000000" parses here, while
                // AsInt32 gives 0 for it.
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    Int64 i = 0;
                    if (Int64.TryParse(str, out i))
                        return i;
                    else
                        return 0;
                case VariantUnion.Tags.Single:
                    var single = ((VariantUnion.Single)u).item;
                    return (Int64)single;
                case VariantUnion.Tags.Double:
                    var dbl = ((VariantUnion.Double)u).item;
                    return (Int64)dbl;
                // Needs at least eight bytes: a Variant holding new Variant(5).AsOctets() gives 0
                // here, while AsInt32 on the same bytes gives 5.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    try
                    {
                        i = BitConverter.ToInt64(buf, 0);
                    }
                    catch (Exception)
                    {
                        i = 0;
                    }
                    return i;
                case VariantUnion.Tags.Void:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// バイト配列に変換して返します。
        /// </summary>
        public byte[] AsOctets()
        {
            var u = union;
            switch (u.Tag)
            {
                // Bool becomes a single byte, 1 or 0, gathered through the F# ArrayCollector.
                case VariantUnion.Tags.Bool:
                    var b = ((VariantUnion.Bool)u).item;
                    var arr = new Microsoft.FSharp.Core.CompilerServices.ArrayCollector<byte>();
                    if (b)
                        arr.Add(1);
                    else
                        arr.Add(0);
                    return arr.Close();
                // Numbers use BitConverter in machine byte order (Int32 and Single give 4 bytes,
                // Int64 and Double give 8), and the As* readers read them back in the same order.
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return BitConverter.GetBytes(int32);
                case VariantUnion.Tags.Int64:
                    var int64 = ((VariantUnion.Int64)u).item;
                    return BitConverter.GetBytes(int64);
                // Strings are encoded as UTF-8, which is not the hex text AsString gives for
                // Octets, e.g. "0AFF" becomes four bytes, not two.
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    return System.Text.Encoding.UTF8.GetBytes(str);
                case VariantUnion.Tags.Single:
                    var sng = ((VariantUnion.Single)u).item;
                    return BitConverter.GetBytes(sng);
                case VariantUnion.Tags.Double:
                    var dbl = ((VariantUnion.Double)u).item;
                    return BitConverter.GetBytes(dbl);
                // Returns the held array itself rather than a copy, so changing the result changes
                // this Variant.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    return buf;
                case VariantUnion.Tags.Void:
                    return new byte[0];
                default:
                    return new byte[0];
            }
        }

        /// <summary>
        /// 現在のVariantを表す型を取得
        /// </summary>
        public VariantType Type
        {
            get
            {
                // Maps each union tag onto the matching VariantType; the comparers and operators
                // switch on this rather than on the tag.
                var u = union;
                switch (u.Tag)
                {
                    case VariantUnion.Tags.Bool:
                        return VariantType.Bool;
                    case VariantUnion.Tags.Int32:
                        return VariantType.Int32;
                    case VariantUnion.Tags.Int64:
                        return VariantType.Int64;
                    case VariantUnion.Tags.String:
                        return VariantType.String;
                    case VariantUnion.Tags.Single:
                        return VariantType.Single;
                    case VariantUnion.Tags.Double:
                        return VariantType.Double;
                    case VariantUnion.Tags.Octets:
                        return VariantType.Octets;
                    case VariantUnion.Tags.Void:
                        return VariantType.Void;
                    default:
                        return VariantType.Bool;
                }
            }
        }

        /// <summary>
        /// 両方のVariantが等しいなら true を返します。
        /// </summary>
        public bool Equals(Variant other)
        {
            // This is an exact comparison: values of different types are never equal, e.g. Int32 1
            // and Int64 1 differ.
            return VariantEqualityComparer.Equals(this, other);
        }

        /// <summary>
        /// 比較の仕方を指定できるバージョンです。
        /// VariantComparisonType.ExactWithIgnoreCaseの場合のみ、文字列を小文字換算して比較しますが、変数型は区別されます。
        /// VariantComparisonType.ConvertedToStringWithIgnoreCaseの場合、文字列に変換して小文字換算で比較して、変数型は変換されて比較されます。
        /// </summary>
        public bool Equals(Variant other, VariantComparisonType comparisonType)
        {
            var x = this;
            var y = other;
            switch (comparisonType)
            {
                case VariantComparisonType.Exact:
                    return VariantEqualityComparer.Equals(x, y);
                // E.g. String "ABC" and "abc" are equal here, but Int32 1 and String "1" are not,
                // because their types differ.
                case VariantComparisonType.ExactWithIgnoreCase:
                    // stringに対してだけIgnoreCaseをつけ加える
                    var xType = x.Type;
                    var typeEqual = (x.Type == y.Type);
                    switch (xType)
                    {
                        case VariantType.String:
                            if (typeEqual)
                                return string.Compare(x.AsString(), y.AsString(), StringComparison.InvariantCultureIgnoreCase) == 0;
                            else
                                return false;
                        default:
                            if (typeEqual)
                                return VariantEqualityComparer.Equals(x, y);
                            else
                                return false;
                    }
                // Compares the AsString forms ordinally, so Int32 1, String "1" and Double 1.0 are
                // all equal, since 1.0 prints as "1"; a Void and an empty String also match.
                case VariantComparisonType.ConvertedToString:
                    return string.Equals(x.AsString(), y.AsString());
                case VariantComparisonType.ConvertedToStringWithIgnoreCase:
                    return string.Compare(x.AsString(), y.AsString(), StringComparison.InvariantCultureIgnoreCase) == 0;
                // Any other comparison type falls back to the case-insensitive string comparison.
                default:
                    return string.Compare(x.AsString(), y.AsString(), StringComparison.InvariantCultureIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// ハッシュ値を返す
        /// </summary>
        public override int GetHashCode()
        {
            // Equal values (same type and same value) get the same hash; different types may
            // collide, e.g. Bool true and Int32 1 both give 1, and Equals then tells them apart.
            var u = union;
            switch (u.Tag)
            {
                case VariantUnion.Tags.Bool:
                    var b = ((VariantUnion.Bool)u).item;
                    return b ? 1 : 0;
                case VariantUnion.Tags.Int32:
                    var int32 = ((VariantUnion.Int32)u).item;
                    return int32;
                // Masking with Int32.MaxValue keeps the low 31 bits, e.g. -1L hashes to 2147483647
                // and 2^31 hashes to 0.
                case VariantUnion.Tags.Int64:
                    var int64 = ((VariantUnion.Int64)u).item;
                    return (int)(int64 & System.Int32.MaxValue);
                case VariantUnion.Tags.String:
                    var str = ((VariantUnion.String)u).item;
                    return str.GetHashCode();
                // Floats hash by their truncated integer part, so 1.2 and 1.9 share the hash 1.
                case VariantUnion.Tags.Single:
                    var sng = ((VariantUnion.Single)u).item;
                    return (int)sng;
                case VariantUnion.Tags.Double:
                    var dbl = ((VariantUnion.Double)u).item;
                    return (int)dbl;
                // Octets hash to the sum of their bytes, so {1, 2} and {2, 1} both give 3 and an
                // empty array gives 0.
                case VariantUnion.Tags.Octets:
                    var buf = ((VariantUnion.Octets)u).item;
                    return Microsoft.FSharp.Collections.SeqModule.Fold(Microsoft.FSharp.Core.FuncConvert.FromFunc<int, byte, int>((i, item) => i + item), 0, buf);
                // All Void values are equal, so they share one constant hash.
                case VariantUnion.Tags.Void:
                    return Int32.MinValue;
                default:
                    return Int32.MinValue;
            }
        }

        /// <summary>
        /// 両方のVariantが等しいなら true を返します。
        /// </summary>
        public override bool Equals(Object obj)
        {
            // Anything that is not a Variant, including null, is unequal.
            var other = obj as Variant;
            if (other != null)
            {
                return VariantEqualityComparer.Equals(this, other);
            }
            return false;
        }

        /// <summary>
        /// Variant足し算クラスです。(加数を加える方にあわせる)
        /// </summary>
        public static Variant operator +(Variant x, Variant y)
        {
            // The result takes x's type and y is converted to it, e.g. Int32 2 + String "3" gives
            // Int32 5, String "a" + Int32 1 gives String "a1", and Bool adds by logical OR.
            switch (x.Type)
            {
                case VariantType.Int32:
                    return new Variant(x.AsInt32() + y.AsInt32());
                case VariantType.Int64:
                    return new Variant(x.AsInt64() + y.AsInt64());
                case VariantType.Single:
                    return new Variant(x.AsSingle() + y.AsSingle());
                case VariantType.Double:
                    return new Variant(x.AsDouble() + y.AsDouble());
                case VariantType.Bool:
                    return new Variant(x.AsBool() || y.AsBool());
                case VariantType.String:
                    return new Variant(x.AsString() + y.AsString());
                // Appends y's AsOctets bytes, e.g. {1} + Int32 1 gives {1, 1, 0, 0, 0} on a
                // little-endian machine.
                case VariantType.Octets:
                    return new Variant(Microsoft.FSharp.Collections.ArrayModule.Concat<byte>(new[] { x.AsOctets(), y.AsOctets() }));
                // A Void x lands here, and since Void's AsString is empty, Void + Int32 5 gives
                // String "5".
                default:
                    return new Variant(x.AsString() + y.AsString());
            }
        }

        /// <summary>
        /// Variant掛け算クラスです。(被乗数を掛ける方にあわせる)
        /// </summary>
        public static Variant operator *(Variant x, Variant y)
        {
            // Follows x's type like +; Bool multiplies by logical AND, and a String, Octets or
            // Void x gives Void whatever y is.
            switch (x.Type)
            {
                case VariantType.Int32:
                    return new Variant(x.AsInt32() * y.AsInt32());
                case VariantType.Int64:
                    return new Variant(x.AsInt64() * y.AsInt64());
                case VariantType.Single:
                    return new Variant(x.AsSingle() * y.AsSingle());
                case VariantType.Double:
                    return new Variant(x.AsDouble() * y.AsDouble());
                case VariantType.Bool:
                    return new Variant(x.AsBool() && y.AsBool());
                default:
                    return new Variant(VariantUnion.NewVoid(null));
            }
        }

        /// <summary>
        /// Variant割り算クラスです。(被除数を割る方にあわせる)
        /// </summary>
        public static Variant operator /(Variant x, Variant y)
        {
            // Unlike + and *, the result type follows the divisor y, e.g. Double 7.0 / Int32 2
            // converts 7.0 to 7 and gives Int32 3, while Int32 7 / Double 2.0 gives Double 3.5.
            switch (y.Type)
            {
                // The integer cases throw DivideByZeroException when y converts to 0; Single and
                // Double give infinity or NaN instead.
                case VariantType.Int32:
                    return new Variant(x.AsInt32() / y.AsInt32());
                case VariantType.Int64:
                    return new Variant(x.AsInt64() / y.AsInt64());
                case VariantType.Single:
                    return new Variant(x.AsSingle() / y.AsSingle());
                case VariantType.Double:
                    return new Variant(x.AsDouble() / y.AsDouble());
                // Bool divides as exclusive OR, so true / false gives true and true / true gives
                // false.
                case VariantType.Bool:
                    return new Variant(x.AsBool() != y.AsBool());
                default:
                    return new Variant(VariantUnion.NewVoid(null));
            }
        }

        bool IEquatable<Variant>.Equals(Variant obj)
        {
            return VariantEqualityComparer.Equals(this, obj);
        }

        /// <summary>
        /// Ordering goes through VariantComparer, which sorts by type before value.
        /// </summary>
        int IComparable<Variant>.CompareTo(Variant obj)
        {
            return VariantComparer.Compare(this, obj);
        }
    }
}
#pragma warning restore 618
