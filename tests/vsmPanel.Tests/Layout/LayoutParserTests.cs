/*
 * Tests the layout parser from both ends. FlowLayout takes markup text and exposes the parsed tree
 * as an F# option. Parser.parse takes an XElement and returns either the tree or an Error result.
 * Expected trees are built from F# lists, options and union cases, which compare by content, so
 * one Assert.Equal checks the whole tree.
 */
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using vsmPanel.Layout;
using Xunit;

namespace vsmPanel.Tests.Layout;

public class LayoutParserTests
{
    /// <summary>
    /// Wraps a string in an F# option. C# sees None as null, so absent attributes below are written
    /// as null.
    /// </summary>
    static FSharpOption<string> Some(string value) => FSharpOption<string>.Some(value);

    /// <summary>
    /// Builds an immutable F# list, so expected values compare by content with the parser's lists.
    /// </summary>
    static FSharpList<T> List<T>(params T[] items) => ListModule.OfArray(items);

    /// <summary>
    /// Sets the first five run fields and leaves the last three as None. The Title run below puts
    /// font style, background and foreground in those places.
    /// </summary>
    static Ast.run Run(string text, FSharpOption<string> align = null, FSharpOption<string> valign = null,
        FSharpOption<string> fontSize = null, FSharpOption<string> fontWeight = null) =>
        new Ast.run(text, align, valign, fontSize, fontWeight, null, null, null);

    [Fact]
    public void Layout_string_becomes_the_ast_with_runs_spans_and_attributes()
    {
        var layout = new FlowLayout(
            "<layout padding='2'>" +
            "<rows>" +
            "<row height='2*' invert='true' border='0,0,0,1' padding='1'>" +
            "<run align='left' valign='top' fontSize='9'>$1</run>" +
            "<run fontWeight='Bold' fontStyle='Italic' background='Red' foreground='#FF00FF00'>Title</run>" +
            "</row>" +
            "<row><span><run>A</run></span><span/></row>" +
            "</rows>" +
            "<rows><row/></rows>" +
            "</layout>");

        // Each <rows> element becomes one inner list of rows, in document order. A childless row
        // gives empty Runs, and an empty <span/> gives an empty run list.
        var expected = new Ast.layout(
            List(
                List(
                    new Ast.row(Some("2*"), FSharpOption<bool>.Some(true), Some("0,0,0,1"), Some("1"),
                        Ast.rowContents.NewRuns(List(
                            Run("$1", align: Some("left"), valign: Some("top"), fontSize: Some("9")),
                            new Ast.run("Title", null, null, null, Some("Bold"), Some("Italic"), Some("Red"), Some("#FF00FF00"))))),
                    new Ast.row(null, null, null, null,
                        Ast.rowContents.NewSpans(List(List(Run("A")), List<Ast.run>())))),
                List(new Ast.row(null, null, null, null, Ast.rowContents.NewRuns(List<Ast.run>())))),
            Some("2"));

        Assert.NotNull(layout.layout);
        Assert.Equal(expected, layout.layout.Value);
    }

    [Theory]
    [InlineData("<grid><rows/></grid>")]                               // root is not <layout>
    [InlineData("<layout><row/></layout>")]                            // row outside a <rows> group
    [InlineData("<layout><rows><row><run/><span/></row></rows></layout>")] // runs and spans mixed
    [InlineData("<layout><rows><row invert='maybe'/></rows></layout>")] // invert is no boolean
    public void Malformed_layout_gives_the_error_result_with_the_markup(string markup)
    {
        var xml = XElement.Parse(markup);

        var result = Parser.parse(xml);

        var error = Assert.IsType<Parser.parseResult.Error>(result);
        // The error carries the element passed in, serialized again, so it equals xml.ToString()
        // rather than the single-quoted input text.
        Assert.Equal(xml.ToString(), error.Item1);
        Assert.NotNull(error.Item2);
    }

    [Fact]
    public void Text_that_is_no_xml_leaves_the_layout_none()
    {
        // Text that is not well-formed XML gives None (null here) instead of an exception.
        Assert.Null(new FlowLayout("<layout><rows>").layout);
    }
}
