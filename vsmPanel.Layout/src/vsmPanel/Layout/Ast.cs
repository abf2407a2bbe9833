/*
 * Models a layout as an immutable tree. A layout holds lists of rows and an optional padding. Each
 * row holds four optional attributes and its contents. The contents are either one list of runs or
 * a list of run lists, and each run holds text plus seven optional string attributes. Each of the
 * four types provides structural equality, hashing and ordering that walk their fields and
 * delegate to the nested lists and options, so two trees are equal only when every field matches.
 * Ordering checks fields in declaration order and stops at the first difference, while the three
 * record types fold the same fields into the hash in reverse order.
 */
namespace vsmPanel.Layout
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using static Microsoft.FSharp.Core.LanguagePrimitives;

    /// <summary>
    /// Defines abstract syntax trees (ASTs) that represent layouts and runs.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Ast
    {
        /// <summary>
        /// Defines an AST "run" (in dotnet Runs are inlines heirarically
        /// lower than paragraphs) that represents text with formatting 
        /// embedded herein.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class run : IEquatable<Ast.run>, IStructuralEquatable, IComparable<Ast.run>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Backing field for text. It may be null: HashRun maps a null text to 0, string.Equals
            /// treats two nulls as equal, and ordinal comparison sorts null before any string.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string _text;
            /// <summary>
            /// Like the six option fields below, None is held as null, and the generic comparison
            /// used by CompareTo orders None before any Some value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _align;
            /// <summary>
            /// Consulted in ordering only after text and align tie.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _valign;
            /// <summary>
            /// First field checked by CompareRunTail once text, align and valign tie.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _fontSize;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _fontWeight;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _fontStyle;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _background;
            /// <summary>
            /// Last tie-breaker in ordering and the first field folded into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _foreground;

            /// <summary>Text string of the run</summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string text => this._text;

            /// <summary>Paragraph attribute: text alignment within run</summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal FSharpOption<string> align => this._align;

            /// <summary>Paragraph attribute: vertical text alignment within run</summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal FSharpOption<string> valign => this._valign;

            /// <summary>Run attribute: font character height</summary>
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal FSharpOption<string> fontSize => this._fontSize;

            /// <summary>Run attribute: font character thickness</summary>
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            internal FSharpOption<string> fontWeight => this._fontWeight;

            /// <summary>Run attribute: font character shape</summary>
            [CompilationMapping(SourceConstructFlags.Field, 5)]
            internal FSharpOption<string> fontStyle => this._fontStyle;

            /// <summary>Run attribute: background color</summary>
            [CompilationMapping(SourceConstructFlags.Field, 6)]
            internal FSharpOption<string> background => this._background;

            /// <summary>Run attribute: foreground color</summary>
            [CompilationMapping(SourceConstructFlags.Field, 7)]
            internal FSharpOption<string> foreground => this._foreground;

            /// <summary>
            /// Stores every argument as given, with no checks, so text may be null and each option
            /// may be None. The backing fields are internal and not readonly, so a run must not
            /// have them changed while it sits in a hashed or sorted collection, because equality,
            /// hashing and ordering all read them.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.run))]
            internal run(string text, FSharpOption<string> align, FSharpOption<string> valign, FSharpOption<string> fontSize, FSharpOption<string> fontWeight, FSharpOption<string> fontStyle, FSharpOption<string> background, FSharpOption<string> foreground)
            {
                this._text = text;
                this._align = align;
                this._valign = valign;
                this._fontSize = fontSize;
                this._fontWeight = fontWeight;
                this._fontStyle = fontStyle;
                this._background = background;
                this._foreground = foreground;
            }

            /// <summary>
            /// Renders the whole record through F# structured %+A formatting, listing each field
            /// with its value.
            /// </summary>
            public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Ast.run, string>>(new PrintfFormat<FSharpFunc<Ast.run, string>, Unit, string, string, Ast.run>("%+A")).Invoke(this); }

            /// <summary>
            /// Orders runs by text, using ordinal character codes, then by align and valign, then
            /// by the remaining five fields via CompareRunTail. The first nonzero result is
            /// returned as it is, so its magnitude is not normalized to -1 or 1. Example: texts "a"
            /// and "b" give a negative value without any attribute being read.
            /// </summary>
            public int CompareTo(Ast.run obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int textComparison;
                        // Ordinal comparison works on UTF-16 code units and ignores culture, so
                        // "B" (66) sorts before "a" (97), and a null text sorts before any
                        // non-null text.
                        textComparison = string.CompareOrdinal(text, obj.text);
                        // Both sign branches return the value unchanged; only zero falls through
                        // to the next field.
                        if (textComparison < 0)
                        {
                            return textComparison;
                        }
                        if (textComparison > 0)
                        {
                            return textComparison;
                        }
                        // Option comparison puts None before Some; two Some values are ordered by
                        // the strings they hold.
                        int alignComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, align, obj.align);
                        if (alignComparison < 0)
                        {
                            return alignComparison;
                        }
                        if (alignComparison > 0)
                        {
                            return alignComparison;
                        }
                        int valignComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, valign, obj.valign);
                        if (valignComparison < 0)
                        {
                            return valignComparison;
                        }
                        if (valignComparison > 0)
                        {
                            return valignComparison;
                        }
                        // The five remaining fields go to the shared tail helper, which uses the
                        // same generic comparer as the align and valign steps above.
                        return Ast.CompareRunTail(this, obj, null);
                    }
                    // A non-null run sorts after a null one, so nulls come first in a sorted
                    // sequence.
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                // Two nulls compare as equal.
                return 0;
            }

            /// <summary>
            /// Casts without a type test. An object that is not a run throws InvalidCastException,
            /// while null passes through and makes this run sort after it.
            /// </summary>
            public int CompareTo(object obj) { return this.CompareTo((Ast.run)obj); }

            /// <summary>
            /// Uses the same field order as CompareTo(run), but the supplied comparer orders every
            /// option field. Text is still compared ordinally, whatever comp is.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // The direct cast runs before any null check, so a non-run argument throws
                // InvalidCastException before anything is compared.
                Ast.run runTemp = (Ast.run)obj;
                if (this != null)
                {
                    if ((Ast.run)obj != null)
                    {
                        int textComparison = string.CompareOrdinal(text, runTemp.text);
                        if (textComparison < 0)
                        {
                            return textComparison;
                        }
                        if (textComparison > 0)
                        {
                            return textComparison;
                        }
                        // Here and in the tail helper, comp, not the generic comparer, orders the
                        // option values.
                        int alignComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, align, runTemp.align);
                        if (alignComparison < 0)
                        {
                            return alignComparison;
                        }
                        if (alignComparison > 0)
                        {
                            return alignComparison;
                        }
                        int valignComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, valign, runTemp.valign);
                        if (valignComparison < 0)
                        {
                            return valignComparison;
                        }
                        if (valignComparison > 0)
                        {
                            return valignComparison;
                        }
                        return Ast.CompareRunTailWithComparer(comp, this, runTemp, null);
                    }
                    return 1;
                }
                if ((Ast.run)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Structural hash that passes comp to the option fields; HashRun shows how the fields
            /// are mixed.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) { return this == null ? 0 : Ast.HashRun(comp, this, null); }

            /// <summary>
            /// Uses F#'s generic equality comparer. Runs equal under Equals(run) therefore hash
            /// alike, since both compare text ordinally and options structurally.
            /// </summary>
            public override sealed int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Returns false for null or any object that is not a run, rather than throwing. comp
            /// governs only the option fields, because EqualsRunWithComparer compares text with
            /// string.Equals.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Ast.run runTemp = obj as Ast.run;
                    if (runTemp != null)
                    {
                        return Ast.EqualsRunWithComparer(this, runTemp, comp, null);
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Compares fields one by one in declaration order and stops at the first mismatch.
            /// Text uses ordinal, case-sensitive string.Equals. Each option must match in both
            /// presence and value, so None equals only None.
            /// </summary>
            public bool Equals(Ast.run obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Two null texts count as equal here, which matches HashRun giving a null
                        // text the value 0.
                        if (string.Equals(text, obj.text))
                        {
                            if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(align, obj.align))
                            {
                                if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(valign, obj.valign))
                                {
                                    if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(fontSize, obj.fontSize))
                                    {
                                        if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(fontWeight, obj.fontWeight))
                                        {
                                            if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(fontStyle, obj.fontStyle))
                                            {
                                                if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(background, obj.background))
                                                {
                                                    return HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(foreground, obj.foreground);
                                                }
                                                return false;
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Uses a type test rather than a cast, so null or any non-run object yields false.
            /// CompareTo(object) instead throws for the wrong type.
            /// </summary>
            public override sealed bool Equals(object obj) { return obj is Ast.run runTemp ? this.Equals(runTemp) : false; }
        }

        /// <summary>
        /// Structural hash read by GetHashCode(comp). It needs a non-null run because the fields
        /// are read directly, and unitVar is ignored. Runs equal under Equals(run) get the same
        /// value, because both treat text ordinally and options structurally.
        /// </summary>
        internal static int HashRun(IEqualityComparer comp, Ast.run @this, Unit unitVar)
        {
            int hash = 0;
            // Fields are folded in reverse order, foreground first and text last, so the text hash
            // carries the least shifting. Each step computes constant + fieldHash + (hash << 6) +
            // (hash >> 2) and lets int arithmetic wrap. With hash = 0 the shift term is 0, so the
            // first step gives -1640531527 + hash(foreground).
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.foreground) + ((hash << 6) + (hash >> 2)));
            // Example with every option None, each hashing to 0: after the first step hash is
            // -1640531527. Its shift term is (-1914802624) + (-410132882), which wraps to
            // 1970031790, so this step yields 329500263.
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.background) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.fontStyle) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.fontWeight) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.fontSize) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.valign) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.align) + ((hash << 6) + (hash >> 2)));
            const int seed = -1640531527;
            string text = @this.text;
            int textHash;
            // A null text contributes 0 instead of throwing, consistent with Equals treating two
            // null texts as equal.
            if (text == null)
            {
                textHash = 0;
            }
            else
            {
                // string.GetHashCode, not comp, is used here, so a comparer passed in cannot
                // change how text contributes to the hash.
                textHash = text.GetHashCode();
            }
            hash = seed + (textHash + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        /// <summary>
        /// Checks the same eight fields in the same order as Equals(run), but each option goes
        /// through comp. Both runs must be non-null because their fields are read directly; unitVar
        /// is not used.
        /// </summary>
        internal static bool EqualsRunWithComparer(Ast.run @this, Ast.run that, IEqualityComparer comp, Unit unitVar)
        {
            // Text equality stays ordinal and ignores comp, which matches how HashRun treats text.
            if (string.Equals(@this.text, that.text))
            {
                if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.align, that.align))
                {
                    if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.valign, that.valign))
                    {
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.fontSize, that.fontSize))
                        {
                            if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.fontWeight, that.fontWeight))
                            {
                                if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.fontStyle, that.fontStyle))
                                {
                                    if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.background, that.background))
                                    {
                                        return HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, @this.foreground, that.foreground);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Orders two runs whose text, align and valign are equal by the remaining fields in
        /// declaration order: fontSize, fontWeight, fontStyle, background, then foreground.
        /// </summary>
        internal static int CompareRunTail(Ast.run @this, Ast.run obj, Unit unitVar)
        {
            // Delegates with the generic comparer, so CompareTo(run) and CompareTo(object, comp)
            // share one loop for these five fields.
            return Ast.CompareRunTailWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);
        }

        /// <summary>
        /// Same order as CompareRunTail, with every field compared by the comparer passed in.
        /// </summary>
        internal static int CompareRunTailWithComparer(IComparer comp, Ast.run @this, Ast.run obj, Unit unitVar)
        {
            // The two arrays must list the same fields in the same order, because index i pairs
            // this run's field with the other run's. New arrays are built on every call.
            FSharpOption<string>[] left = { @this.fontSize, @this.fontWeight, @this.fontStyle, @this.background, @this.foreground };
            FSharpOption<string>[] right = { obj.fontSize, obj.fontWeight, obj.fontStyle, obj.background, obj.foreground };
            // Example: fontSize is Some "12" on both runs, and fontWeight is None against Some
            // "bold". Index 0 gives 0 and index 1 gives a negative value, since None comes before
            // Some. That value is returned without reading fontStyle, background or foreground.
            for (int i = 0; i < left.Length; i++)
            {
                int fieldComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, left[i], right[i]);
                if (fieldComparison != 0)
                {
                    return fieldComparison;
                }
            }
            // All five fields tie here; CompareTo reports 0 only because text, align and valign
            // tied before reaching this helper.
            return 0;
        }

        /// <summary>
        /// Defines the contents of an AST "row", which may be either
        /// Runs or Spans.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal abstract class rowContents : IEquatable<Ast.rowContents>, IStructuralEquatable, IComparable<Ast.rowContents>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Internal parameterless constructor for the two case classes. NewRuns and NewSpans
            /// wrap their argument in the matching case.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.rowContents))]
            [DebuggerNonUserCode]
            internal rowContents()
            {
            }

            /// <summary>Main row contents are inlines.</summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            internal static Ast.rowContents NewRuns(FSharpList<Ast.run> item) { return new Ast.rowContents.Runs(item); }

            /// <summary>
            /// True only for the Runs case. Only the type is tested, so the list it holds does not
            /// matter.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsRuns
            {
                [DebuggerNonUserCode]
                get { return this is Ast.rowContents.Runs; }
            }

            /// <summary>Row contents is a list of possibly empty lists of inlines,</summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static Ast.rowContents NewSpans(FSharpList<FSharpList<Ast.run>> item) { return new Ast.rowContents.Spans(item); }

            /// <summary>
            /// True only for the Spans case.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsSpans
            {
                [DebuggerNonUserCode]
                get { return this is Ast.rowContents.Spans; }
            }

            /// <summary>
            /// Numeric case tag: 1 for Spans and 0 for anything else. Ordering and hashing use the
            /// same numbering, so Runs sorts before Spans.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get { return this is Ast.rowContents.Spans ? 1 : 0; }
            }

            /// <summary>
            /// Debugger display text, produced with the %+0.8A format rather than ToString's %+A.
            /// The DebuggerDisplay attributes on this class and on both cases point here.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Ast.rowContents, string>>(new PrintfFormat<FSharpFunc<Ast.rowContents, string>, Unit, string, string, string>("%+0.8A")).Invoke(this); }

            /// <summary>
            /// Plain string form using %+A, without the 0.8 setting that the debugger display uses.
            /// </summary>
            public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Ast.rowContents, string>>(new PrintfFormat<FSharpFunc<Ast.rowContents, string>, Unit, string, string, Ast.rowContents>("%+A")).Invoke(this); }

            /// <summary>
            /// Orders first by case, then by the list each case holds. Example: any Runs compared
            /// with any Spans returns 0 - 1 = -1, whatever their lists contain.
            /// </summary>
            public int CompareTo(Ast.rowContents obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag;
                        // The tag is computed inline with the same rule as the Tag property.
                        if (this is Ast.rowContents.Spans)
                        {
                            thisTag = 1;
                        }
                        else
                        {
                            thisTag = 0;
                        }
                        int otherTag;
                        if (obj is Ast.rowContents.Spans)
                        {
                            otherTag = 1;
                        }
                        else
                        {
                            otherTag = 0;
                        }
                        if (thisTag == otherTag)
                        {
                            IComparer genericComparer;
                            // The tags matched, so obj is the same case and the cast of obj relies
                            // on that. The fall-through below treats every value that is not Runs
                            // as Spans.
                            if (this is Ast.rowContents.Runs)
                            {
                                Ast.rowContents.Runs runTemp = (Ast.rowContents.Runs)this;
                                Ast.rowContents.Runs runTemp2 = (Ast.rowContents.Runs)obj;
                                genericComparer = LanguagePrimitives.GenericComparer;
                                FSharpList<Ast.run> runs = runTemp.item;
                                FSharpList<Ast.run> otherRuns = runTemp2.item;
                                // F# list comparison goes element by element, with runs compared
                                // through the generic comparer, which uses run's own ordering.
                                // When one list is a prefix of the other, the shorter list sorts
                                // first.
                                return runs.CompareTo(otherRuns, genericComparer);
                            }
                            Ast.rowContents.Spans spanTemp = (Ast.rowContents.Spans)this;
                            Ast.rowContents.Spans spanTemp2 = (Ast.rowContents.Spans)obj;
                            genericComparer = LanguagePrimitives.GenericComparer;
                            FSharpList<FSharpList<Ast.run>> spans = spanTemp.item;
                            FSharpList<FSharpList<Ast.run>> otherSpans = spanTemp2.item;
                            // Each element is itself a run list, so inner lists are compared in
                            // the same element-by-element way. An empty inner list sorts before
                            // any non-empty one.
                            return spans.CompareTo(otherSpans, genericComparer);
                        }
                        // Reached only when the tags differ: Runs minus Spans is -1 and Spans
                        // minus Runs is 1.
                        return thisTag - otherTag;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Casts without a type test, so an argument that is not a rowContents throws
            /// InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) { return this.CompareTo((Ast.rowContents)obj); }

            /// <summary>
            /// Same ordering as CompareTo(rowContents), but comp is passed into the list comparison
            /// so that it reaches each run.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // The cast happens before the null checks, so a wrong type throws even when this
                // value exists.
                Ast.rowContents rowContentsTemp = (Ast.rowContents)obj;
                if (this != null)
                {
                    if ((Ast.rowContents)obj != null)
                    {
                        int thisTag;
                        if (this is Ast.rowContents.Spans)
                        {
                            thisTag = 1;
                        }
                        else
                        {
                            thisTag = 0;
                        }
                        int otherTag;
                        if (rowContentsTemp is Ast.rowContents.Spans)
                        {
                            otherTag = 1;
                        }
                        else
                        {
                            otherTag = 0;
                        }
                        if (thisTag == otherTag)
                        {
                            if (this is Ast.rowContents.Runs)
                            {
                                Ast.rowContents.Runs runTemp = (Ast.rowContents.Runs)this;
                                Ast.rowContents.Runs runTemp2 = (Ast.rowContents.Runs)rowContentsTemp;
                                FSharpList<Ast.run> runs = runTemp.item;
                                FSharpList<Ast.run> otherRuns = runTemp2.item;
                                // comp is used for every run in both lists in place of the generic
                                // comparer.
                                return runs.CompareTo(otherRuns, comp);
                            }
                            Ast.rowContents.Spans spanTemp = (Ast.rowContents.Spans)this;
                            Ast.rowContents.Spans spanTemp2 = (Ast.rowContents.Spans)rowContentsTemp;
                            FSharpList<FSharpList<Ast.run>> spans = spanTemp.item;
                            FSharpList<FSharpList<Ast.run>> otherSpans = spanTemp2.item;
                            return spans.CompareTo(otherSpans, comp);
                        }
                        return thisTag - otherTag;
                    }
                    return 1;
                }
                if ((Ast.rowContents)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Hashes the case together with its list. comp is passed into the list hash so it
            /// reaches every run.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // Runs case, seeded with its tag 0.
                    if (this is Ast.rowContents.Runs runTemp)
                    {
                        hash = 0;
                        // With hash = 0 the shift term is 0, giving -1640531527 + listHash.
                        hash = -1640531527 + (runTemp.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    Ast.rowContents.Spans spanTemp = (Ast.rowContents.Spans)this;
                    // The Spans case is seeded with its tag 1, so its shift term is (1 << 6) + (1
                    // >> 2) = 64 and the result is -1640531527 + listHash + 64. A Runs and a Spans
                    // whose lists hash alike still differ by 64.
                    hash = 1;
                    hash = -1640531527 + (spanTemp.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            /// <summary>
            /// Default hash through the generic equality comparer, consistent with
            /// Equals(rowContents).
            /// </summary>
            public override sealed int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Returns false for null, for any object that is not a rowContents, and for differing
            /// cases. Otherwise it compares the two lists with comp, by element and by length.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Ast.rowContents rowContentsTemp = obj as Ast.rowContents;
                    if (rowContentsTemp != null)
                    {
                        int thisTag;
                        if (this is Ast.rowContents.Spans)
                        {
                            thisTag = 1;
                        }
                        else
                        {
                            thisTag = 0;
                        }
                        int otherTag;
                        if (rowContentsTemp is Ast.rowContents.Spans)
                        {
                            otherTag = 1;
                        }
                        else
                        {
                            otherTag = 0;
                        }
                        if (thisTag == otherTag)
                        {
                            if (this is Ast.rowContents.Runs)
                            {
                                Ast.rowContents.Runs runTemp = (Ast.rowContents.Runs)this;
                                Ast.rowContents.Runs runTemp2 = (Ast.rowContents.Runs)rowContentsTemp;
                                FSharpList<Ast.run> runs = runTemp.item;
                                FSharpList<Ast.run> otherRuns = runTemp2.item;
                                return runs.Equals(otherRuns, comp);
                            }
                            Ast.rowContents.Spans spanTemp = (Ast.rowContents.Spans)this;
                            Ast.rowContents.Spans spanTemp2 = (Ast.rowContents.Spans)rowContentsTemp;
                            FSharpList<FSharpList<Ast.run>> spans = spanTemp.item;
                            FSharpList<FSharpList<Ast.run>> otherSpans = spanTemp2.item;
                            return spans.Equals(otherSpans, comp);
                        }
                        // Different cases are never equal, even when both lists are empty.
                        return false;
                    }
                    return false;
                }
                if (obj == null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Uses the same case test as the comparer version, then compares the lists
            /// structurally, element by element.
            /// </summary>
            public bool Equals(Ast.rowContents obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag;
                        if (this is Ast.rowContents.Spans)
                        {
                            thisTag = 1;
                        }
                        else
                        {
                            thisTag = 0;
                        }
                        int otherTag;
                        if (obj is Ast.rowContents.Spans)
                        {
                            otherTag = 1;
                        }
                        else
                        {
                            otherTag = 0;
                        }
                        if (thisTag == otherTag)
                        {
                            if (this is Ast.rowContents.Runs)
                            {
                                Ast.rowContents.Runs runTemp = (Ast.rowContents.Runs)this;
                                Ast.rowContents.Runs runTemp2 = (Ast.rowContents.Runs)obj;
                                return HashCompare.GenericEqualityERIntrinsic<FSharpList<Ast.run>>(runTemp.item, runTemp2.item);
                            }
                            Ast.rowContents.Spans spanTemp = (Ast.rowContents.Spans)this;
                            Ast.rowContents.Spans spanTemp2 = (Ast.rowContents.Spans)obj;
                            return HashCompare.GenericEqualityERIntrinsic<FSharpList<FSharpList<Ast.run>>>(spanTemp.item, spanTemp2.item);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Type test, so null or any object that is not a rowContents returns false.
            /// </summary>
            public override sealed bool Equals(object obj) { return obj is Ast.rowContents rowContentsTemp ? this.Equals(rowContentsTemp) : false; }

            /// <summary>Main row contents are inlines.</summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(Ast.rowContents.RunsDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class Runs : Ast.rowContents
            {
                /// <summary>
                /// Inline list of this case, which may be empty. Equality, ordering and hashing all
                /// read it directly.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpList<Ast.run> item;

                /// <summary>
                /// Holds the given list directly. F# lists are immutable, so the contents of this
                /// case cannot change afterward through that list.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.rowContents))]
                [DebuggerNonUserCode]
                internal Runs(FSharpList<Ast.run> item) { this.item = item; }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                internal FSharpList<Ast.run> Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            /// <summary>Row contents is a list of possibly empty lists of inlines,</summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(Ast.rowContents.SpansDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class Spans : Ast.rowContents
            {
                /// <summary>
                /// List of run lists. The outer list and any inner list may be empty, and the order
                /// of the outer list matters for both equality and ordering.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpList<FSharpList<Ast.run>> item;

                /// <summary>
                /// Holds the given nested list directly; F# lists are immutable.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.rowContents))]
                [DebuggerNonUserCode]
                internal Spans(FSharpList<FSharpList<Ast.run>> item) { this.item = item; }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                internal FSharpList<FSharpList<Ast.run>> Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            /// <summary>
            /// Debugger proxy named by DebuggerTypeProxy on Runs. It shows the case's list as Item
            /// in place of the hidden field.
            /// </summary>
            [SpecialName]
            internal class RunsDebugView
            {
                /// <summary>
                /// The case value being displayed, set once by the constructor.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Ast.rowContents.Runs _obj;

                /// <summary>
                /// The debugger calls this with the Runs value being inspected.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.rowContents))]
                [DebuggerNonUserCode]
                public RunsDebugView(Ast.rowContents.Runs obj) { this._obj = obj; }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public FSharpList<Ast.run> Item
                {
                    [DebuggerNonUserCode]
                    get { return this._obj.item; }
                }
            }

            /// <summary>
            /// Debugger proxy named by DebuggerTypeProxy on Spans. It exposes the nested list as
            /// Item.
            /// </summary>
            [SpecialName]
            internal class SpansDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Ast.rowContents.Spans _obj;

                /// <summary>
                /// The debugger calls this with the Spans value being inspected.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.rowContents))]
                [DebuggerNonUserCode]
                public SpansDebugView(Ast.rowContents.Spans obj) { this._obj = obj; }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public FSharpList<FSharpList<Ast.run>> Item
                {
                    [DebuggerNonUserCode]
                    get { return this._obj.item; }
                }
            }
        }

        /// <summary>
        /// Defines an AST "row" component of a layout, which may contain either
        /// Runs or Spans as defined in the rowContents type.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class row : IEquatable<Ast.row>, IStructuralEquatable, IComparable<Ast.row>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Compared first when ordering rows and folded last into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _height;
            /// <summary>
            /// Option of bool, so ordering places None before Some false, and Some false before
            /// Some true.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<bool> _invert;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _border;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _padding;
            /// <summary>
            /// Must be non-null, because equality, hashing and ordering call methods on it
            /// directly.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Ast.rowContents _contents;

            /// <summary>Row attribute: row height</summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal FSharpOption<string> height => this._height;

            /// <summary>Row attribute: Reverse highlight while touched</summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal FSharpOption<bool> invert => this._invert;

            /// <summary>Row attribute: border surrounding row contents</summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal FSharpOption<string> border => this._border;

            /// <summary>Row attribute: space between border and contents</summary>
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal FSharpOption<string> padding => this._padding;

            /// <summary>Row contents.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            internal Ast.rowContents contents => this._contents;

            /// <summary>
            /// Stores the arguments as given. The fields are internal and not readonly, so changing
            /// one after a row is placed in a hashed or sorted collection would break lookups
            /// there.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.row))]
            internal row(FSharpOption<string> height, FSharpOption<bool> invert, FSharpOption<string> border, FSharpOption<string> padding, Ast.rowContents contents)
            {
                this._height = height;
                this._invert = invert;
                this._border = border;
                this._padding = padding;
                this._contents = contents;
            }
            public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Ast.row, string>>(new PrintfFormat<FSharpFunc<Ast.row, string>, Unit, string, string, Ast.row>("%+A")).Invoke(this); }

            /// <summary>
            /// Handles null here. CompareRows sets the field order: height, invert, border,
            /// padding, then contents.
            /// </summary>
            public int CompareTo(Ast.row obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return Ast.CompareRows(this, obj, null);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Casts without a type test, so an argument that is not a row throws
            /// InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) { return this.CompareTo((Ast.row)obj); }

            public int CompareTo(object obj, IComparer comp)
            {
                // Casts before the null checks, so a non-row argument throws InvalidCastException.
                // comp then flows through CompareRowsWithComparer into the contents and their
                // runs.
                Ast.row rowTemp = (Ast.row)obj;
                if (this != null)
                {
                    if ((Ast.row)obj != null)
                    {
                        return Ast.CompareRowsWithComparer(comp, this, rowTemp, null);
                    }
                    return 1;
                }
                if ((Ast.row)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Folds contents first and height last, the reverse of the comparison order, with the
            /// same mixing step as the run hash. comp is passed to contents and to each option
            /// hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // With hash = 0 the shift term is 0, so this step gives -1640531527 plus the
                    // contents hash.
                    hash = -1640531527 + (contents.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, padding) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, border) + ((hash << 6) + (hash >> 2)));
                    // invert is hashed through comp as an option of bool, just like the string
                    // options.
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<bool>>(comp, invert) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, height) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            /// <summary>
            /// Default hash through the generic equality comparer, consistent with Equals(row).
            /// </summary>
            public override sealed int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Returns false for null or any object that is not a row. It compares height, invert,
            /// border and padding with comp before contents, so differing attributes skip the
            /// deeper list comparison.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Ast.row rowTemp = obj as Ast.row;
                    if (rowTemp != null)
                    {
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, height, rowTemp.height))
                        {
                            if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<bool>>(comp, invert, rowTemp.invert))
                            {
                                if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, border, rowTemp.border))
                                {
                                    if (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, padding, rowTemp.padding))
                                    {
                                        Ast.rowContents item = contents;
                                        Ast.rowContents otherContents = rowTemp.contents;
                                        // Passes comp into rowContents so that it reaches every
                                        // run in the contents.
                                        return item.Equals(otherContents, comp);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                if (obj == null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Uses the same field order as the comparer version and ends with rowContents
            /// equality, which checks the case and then the list.
            /// </summary>
            public bool Equals(Ast.row obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(height, obj.height))
                        {
                            if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<bool>>(invert, obj.invert))
                            {
                                if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(border, obj.border))
                                {
                                    if (HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(padding, obj.padding))
                                    {
                                        // Contents of the other case, or with differing lists,
                                        // make the rows unequal.
                                        return contents.Equals(obj.contents);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Type test, so null or any object that is not a row returns false.
            /// </summary>
            public override sealed bool Equals(object obj) { return obj is Ast.row rowTemp ? this.Equals(rowTemp) : false; }
        }

        /// <summary>
        /// Orders height, invert, border, padding, then contents, each with the generic comparer;
        /// unitVar is unused. Example: a row with height Some "10" against one with None returns a
        /// positive value at once, since None sorts before Some.
        /// </summary>
        internal static int CompareRows(Ast.row @this, Ast.row obj, Unit unitVar)
        {
            int heightComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, @this.height, obj.height);
            if (heightComparison < 0)
            {
                return heightComparison;
            }
            if (heightComparison > 0)
            {
                return heightComparison;
            }
            int invertComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<bool>>(LanguagePrimitives.GenericComparer, @this.invert, obj.invert);
            if (invertComparison < 0)
            {
                return invertComparison;
            }
            if (invertComparison > 0)
            {
                return invertComparison;
            }
            int borderComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, @this.border, obj.border);
            if (borderComparison < 0)
            {
                return borderComparison;
            }
            if (borderComparison > 0)
            {
                return borderComparison;
            }
            int paddingComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, @this.padding, obj.padding);
            if (paddingComparison < 0)
            {
                return paddingComparison;
            }
            if (paddingComparison > 0)
            {
                return paddingComparison;
            }
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            Ast.rowContents item = @this.contents;
            Ast.rowContents otherContents = obj.contents;
            // Contents break the final tie, so with otherwise equal attributes a Runs row sorts
            // before a Spans row.
            return item.CompareTo(otherContents, genericComparer);
        }

        /// <summary>
        /// Same order as CompareRows, but comp is used for every field and passed into the
        /// contents.
        /// </summary>
        internal static int CompareRowsWithComparer(IComparer comp, Ast.row @this, Ast.row objTemp, Unit unitVar)
        {
            int heightComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, @this.height, objTemp.height);
            if (heightComparison < 0)
            {
                return heightComparison;
            }
            if (heightComparison > 0)
            {
                return heightComparison;
            }
            int invertComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<bool>>(comp, @this.invert, objTemp.invert);
            if (invertComparison < 0)
            {
                return invertComparison;
            }
            if (invertComparison > 0)
            {
                return invertComparison;
            }
            int borderComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, @this.border, objTemp.border);
            if (borderComparison < 0)
            {
                return borderComparison;
            }
            if (borderComparison > 0)
            {
                return borderComparison;
            }
            int paddingComparison = HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, @this.padding, objTemp.padding);
            if (paddingComparison < 0)
            {
                return paddingComparison;
            }
            if (paddingComparison > 0)
            {
                return paddingComparison;
            }
            Ast.rowContents item = @this.contents;
            Ast.rowContents otherContents = objTemp.contents;
            // comp reaches the runs through rowContents.CompareTo(object, comp).
            return item.CompareTo(otherContents, comp);
        }

        /// <summary>
        /// Defines an AST "layout" component of a layout.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class layout : IEquatable<Ast.layout>, IStructuralEquatable, IComparable<Ast.layout>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Outer list of row lists. Ordering, equality and hashing treat the nesting
            /// structurally, so [[a];[b]] and [[a;b]] differ even though they hold the same rows.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpList<FSharpList<Ast.row>> _rowLists;
            /// <summary>
            /// Compared after rowLists and hashed before them.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> _padding;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal FSharpList<FSharpList<Ast.row>> rowLists => this._rowLists;
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal FSharpOption<string> padding => this._padding;

            /// <summary>
            /// Stores both values as given. rowLists must be non-null, because the comparison,
            /// equality and hash methods call methods on it.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Ast.layout))]
            internal layout(FSharpList<FSharpList<Ast.row>> rowLists, FSharpOption<string> padding)
            {
                this._rowLists = rowLists;
                this._padding = padding;
            }

            public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Ast.layout, string>>(new PrintfFormat<FSharpFunc<Ast.layout, string>, Unit, string, string, Ast.layout>("%+A")).Invoke(this); }

            /// <summary>
            /// Compares the row lists first and uses padding only when the lists tie.
            /// </summary>
            public int CompareTo(Ast.layout obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int rowListsComparison;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        FSharpList<FSharpList<Ast.row>> item = this.rowLists;
                        FSharpList<FSharpList<Ast.row>> otherRowLists = obj.rowLists;
                        // F# list ordering goes element by element, with a shorter prefix list
                        // first. Each inner list is compared the same way, and rows are compared
                        // through CompareRows via the generic comparer.
                        rowListsComparison = item.CompareTo(otherRowLists, genericComparer);
                        if (rowListsComparison < 0)
                        {
                            return rowListsComparison;
                        }
                        if (rowListsComparison > 0)
                        {
                            return rowListsComparison;
                        }
                        // Padding breaks the tie, with None sorting before Some.
                        return HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, padding, obj.padding);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Casts without a type test, so an argument that is not a layout throws
            /// InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) { return this.CompareTo((Ast.layout)obj); }

            public int CompareTo(object obj, IComparer comp)
            {
                // The cast comes before the null checks, so a wrong type throws at once.
                Ast.layout layoutTemp = (Ast.layout)obj;
                if (this != null)
                {
                    if ((Ast.layout)obj != null)
                    {
                        int rowListsComparison;
                        FSharpList<FSharpList<Ast.row>> item = this.rowLists;
                        FSharpList<FSharpList<Ast.row>> otherRowLists = layoutTemp.rowLists;
                        // comp is handed down to every row and, from there, to the runs.
                        rowListsComparison = item.CompareTo(otherRowLists, comp);
                        if (rowListsComparison < 0)
                        {
                            return rowListsComparison;
                        }
                        if (rowListsComparison > 0)
                        {
                            return rowListsComparison;
                        }
                        return HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, padding, layoutTemp.padding);
                    }
                    return 1;
                }
                if ((Ast.layout)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Mixes in padding first and then the hash of the row lists, passing comp into the
            /// list so it reaches every row and run.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // With hash = 0 the shift term is 0, so this step gives -1640531527 +
                    // hash(padding).
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, padding) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (rowLists.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            /// <summary>
            /// Default hash through the generic equality comparer, consistent with Equals(layout).
            /// </summary>
            public override sealed int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Returns false for null or any object that is not a layout. rowLists are compared
            /// first, so padding is read only when the lists match.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Ast.layout layoutTemp = obj as Ast.layout;
                    if (layoutTemp != null)
                    {
                        FSharpList<FSharpList<Ast.row>> item = rowLists;
                        FSharpList<FSharpList<Ast.row>> otherRowLists = layoutTemp.rowLists;
                        if (item.Equals(otherRowLists, comp))
                        {
                            return HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, padding, layoutTemp.padding);
                        }
                        return false;
                    }
                    return false;
                }
                if (obj == null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares rowLists structurally first, then padding; a null argument gives false.
            /// </summary>
            public bool Equals(Ast.layout obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (HashCompare.GenericEqualityERIntrinsic<FSharpList<FSharpList<Ast.row>>>(rowLists, obj.rowLists))
                        {
                            return HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(padding, obj.padding);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Type test, so null or any object that is not a layout returns false.
            /// </summary>
            public override sealed bool Equals(object obj) { return obj is Ast.layout layoutTemp ? this.Equals(layoutTemp) : false; }
        }
    }
}
