/*
 * Turns an XML layout description into an Ast.layout tree and returns the outcome as a parseResult
 * instead of letting exceptions escape. parse calls Impl.parseLayout, which walks layout, rows,
 * row, then span or run, checking each element's name with expect and reading optional attributes
 * as F# options. Any exception thrown during that walk becomes an Error that holds the source XML
 * text and the exception. parseResult is a hand-written two-case union with equality and hashing
 * over its case and fields.
 */
namespace vsmPanel.Layout;

using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

static partial class Parser
{
    // -------------------------------
    // Top-level Parse entry
    // -------------------------------
    internal static parseResult parse(XElement xml)
    {
        try
        {
            var layout = Impl.parseLayout(xml);
            return parseResult.NewSuccess(layout);
        }
        catch (Exception ex)
        {
            // The whole element's text is kept with the exception, so a caller can report which
            // input failed.
            return parseResult.NewError(xml.ToString(), ex);
        }
    }

    internal abstract class parseResult : IEquatable<parseResult>
    {
        internal parseResult()
        {
        }

        internal static parseResult NewSuccess(Ast.layout item)
        {
            return new Success(item);
        }

        internal static parseResult NewError(string item1, Exception item2)
        {
            return new Error(item1, item2);
        }

        internal bool IsSuccess => this is Success;

        internal bool IsError => this is Error;

        /// <summary>
        /// Success is 0 and Error is 1; Equals compares this first, so the two cases never compare
        /// equal.
        /// </summary>
        internal int Tag => this is Error ? 1 : 0;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<parseResult, string>>(
                new PrintfFormat<FSharpFunc<parseResult, string>, Unit, string, string, parseResult>("%+A")).Invoke(this);
        }

        public sealed override int GetHashCode()
        {
            const int seed = -1640531527;
            if (this is Success success)
            {
                // A Success hashes only its layout, added to the seed.
                return seed + success.item.GetHashCode();
            }
            var error = (Error)this;
            // Error mixes item2 first, then folds in item1 with shifts; with both fields null,
            // hash is seed + 64 and then becomes seed + ((hash << 6) + (hash >> 2)), and any
            // overflow wraps because the arithmetic is unchecked.
            int hash = seed + ((error.item2?.GetHashCode() ?? 0) + (1 << 6));
            hash = seed + ((error.item1?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public bool Equals(parseResult obj)
        {
            // A null argument or a different case gives false before any cast, so the casts below
            // cannot fail.
            if (obj == null || Tag != obj.Tag)
            {
                return false;
            }
            if (this is Success success)
            {
                return success.item.Equals(((Success)obj).item);
            }
            var error = (Error)this;
            var other = (Error)obj;
            // object.Equals on exceptions that do not override Equals is true only for the same
            // instance or two nulls.
            return string.Equals(error.item1, other.item1) && object.Equals(error.item2, other.item2);
        }

        public sealed override bool Equals(object obj)
        {
            return obj is parseResult other && Equals(other);
        }

        internal class Success : parseResult
        {
            internal readonly Ast.layout item;

            internal Success(Ast.layout item)
            {
                this.item = item;
            }

            internal Ast.layout Item => item;
        }

        internal class Error : parseResult
        {
            internal readonly string item1;
            internal readonly Exception item2;

            internal Error(string item1, Exception item2)
            {
                this.item1 = item1;
                this.item2 = item2;
            }

            internal string Item1 => item1;

            internal Exception Item2 => item2;
        }
    }

    internal static partial class Impl
    {
        // Empty run instance.
        internal static Ast.run emptyRun { get; } =
            new Ast.run("", null, null, null, null, null, null, null);

        /// <summary>
        /// Reads &lt;layout padding&gt; holding &lt;rows&gt; groups of &lt;row height invert border
        /// padding&gt;. A row holds &lt;run&gt; elements, or &lt;span&gt; elements that each hold
        /// runs; a run's text is its content and align, valign, fontSize, fontWeight, fontStyle,
        /// background and foreground are its attributes. Any other element, a row mixing runs and
        /// spans, or an invert that is not an XML boolean throws.
        /// </summary>
        internal static Ast.layout parseLayout(XElement xml)
        {
            expect(xml, "layout");
            // Every child of layout is handed to parseRows, so any child that is not rows throws;
            // padding stays None when absent.
            return new Ast.layout(ListModule.OfSeq(xml.Elements().Select(parseRows)), attribute(xml, "padding"));
        }

        static FSharpList<Ast.row> parseRows(XElement xml)
        {
            expect(xml, "rows");
            return ListModule.OfSeq(xml.Elements().Select(parseRow));
        }

        static Ast.row parseRow(XElement xml)
        {
            expect(xml, "row");
            // Materialized once so the All check and the Select read the same list; a row with no
            // children falls to Runs with an empty list.
            var children = xml.Elements().ToList();
            // Spans only when every child is a span; otherwise each child must be a run.
            var contents = children.Count > 0 && children.All(child => child.Name == "span")
                ? Ast.rowContents.NewSpans(ListModule.OfSeq(children.Select(parseSpan)))
                : Ast.rowContents.NewRuns(ListModule.OfSeq(children.Select(parseRun)));
            // XmlConvert.ToBoolean accepts only true, false, 1 or 0, so a value such as yes throws
            // a FormatException and the whole parse becomes an Error.
            var invert = attribute(xml, "invert");
            return new Ast.row(attribute(xml, "height"),
                invert == null ? null : FSharpOption<bool>.Some(XmlConvert.ToBoolean(invert.Value)),
                attribute(xml, "border"), attribute(xml, "padding"), contents);
        }

        static FSharpList<Ast.run> parseSpan(XElement xml)
        {
            expect(xml, "span");
            return ListModule.OfSeq(xml.Elements().Select(parseRun));
        }

        static Ast.run parseRun(XElement xml)
        {
            expect(xml, "run");
            // Value concatenates all descendant text, so child elements inside a run are not
            // checked but their text joins the run's text.
            return new Ast.run(xml.Value, attribute(xml, "align"), attribute(xml, "valign"),
                attribute(xml, "fontSize"), attribute(xml, "fontWeight"), attribute(xml, "fontStyle"),
                attribute(xml, "background"), attribute(xml, "foreground"));
        }

        static void expect(XElement xml, string name)
        {
            if (xml.Name != name)
            {
                // Thrown for any name mismatch and turned into an Error by parse, which aborts the
                // whole layout at the first bad element.
                throw new FormatException($"Expected <{name}> but found <{xml.Name}>.");
            }
        }

        // A missing attribute is None (null); a present one is Some, even when empty.
        static FSharpOption<string> attribute(XElement xml, string name)
        {
            var attr = xml.Attribute(name);
            // F# represents None as null, so a missing attribute returns null.
            return attr == null ? null : FSharpOption<string>.Some(attr.Value);
        }
    }
}
