/*
 * Holds the value of a Variant as a closed set of cases. Each case is a sealed nested class that
 * keeps its value in a readonly item field and reports a constant Tag. Void carries no data, so
 * one shared instance serves every request for it. The other cases have internal constructors, so
 * outside the assembly they can be read but not created.
 */
using System;
using Microsoft.FSharp.Core;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// The value held by a <see cref="Variant"/>: one case class per <see cref="VariantType"/>,
    /// told apart by <see cref="Tag"/>, each with its value in <c>item</c>.
    /// </summary>
    [Serializable]
    public abstract class VariantUnion
    {
        /// <summary>
        /// These are constants, so they can serve as case labels in a switch on Tag.
        /// </summary>
        public static class Tags
        {
            public const int Void = 0;
            public const int Bool = 1;
            public const int Int32 = 2;
            public const int Int64 = 3;
            public const int Single = 4;
            public const int Double = 5;
            public const int String = 6;
            public const int Octets = 7;
        }

        /// <summary>
        /// A single Void is enough because it has no fields; two Void unions are therefore the same
        /// object.
        /// </summary>
        private static readonly VariantUnion s_void = new Void();

        /// <summary>
        /// The constructor is private, so only the nested cases can derive and the eight tags cover
        /// every subclass.
        /// </summary>
        private VariantUnion()
        {
        }

        public abstract int Tag { get; }

        /// <summary>
        /// Unit holds no data, so the argument is ignored and the shared instance is returned.
        /// </summary>
        public static VariantUnion NewVoid(Unit item) => s_void;

        [Serializable]
        private sealed class Void : VariantUnion
        {
            public override int Tag => Tags.Void;
        }

        [Serializable]
        public sealed class Bool : VariantUnion
        {
            internal readonly bool item;

            internal Bool(bool item) => this.item = item;

            public override int Tag => Tags.Bool;
        }

        [Serializable]
        public sealed class Int32 : VariantUnion
        {
            internal readonly int item;

            internal Int32(int item) => this.item = item;

            public override int Tag => Tags.Int32;
        }

        [Serializable]
        public sealed class Int64 : VariantUnion
        {
            internal readonly long item;

            internal Int64(long item) => this.item = item;

            public override int Tag => Tags.Int64;
        }

        [Serializable]
        public sealed class Single : VariantUnion
        {
            internal readonly float item;

            internal Single(float item) => this.item = item;

            public override int Tag => Tags.Single;
        }

        [Serializable]
        public sealed class Double : VariantUnion
        {
            internal readonly double item;

            internal Double(double item) => this.item = item;

            public override int Tag => Tags.Double;
        }

        [Serializable]
        public sealed class String : VariantUnion
        {
            internal readonly string item;

            internal String(string item) => this.item = item;

            public override int Tag => Tags.String;
        }

        [Serializable]
        public sealed class Octets : VariantUnion
        {
            /// <summary>
            /// The array reference is stored as given, not copied, so changes through the caller's
            /// array show here.
            /// </summary>
            internal readonly byte[] item;

            internal Octets(byte[] item) => this.item = item;

            public override int Tag => Tags.Octets;
        }
    }
}
