/*
 * Checks that the report message writes the creation disposition as its integer value, so Modify
 * and Existing give different XML.
 */
using System.Xml.Linq;
using vsmPanel.Data;
using vsmPanel.Remote.Messages;
using vsmPanel.Transport;
using Xunit;

namespace vsmPanel.Tests.Remote;

public sealed class ReportMessageTests
{
    /// <summary>
    /// Clearing the log (Modify) and editing a comment (Existing) must not send the same message.
    /// </summary>
    [Fact]
    public void ClearLogAndCommentEditSendDifferentDispositions()
    {
        Assert.NotEqual(RenderedDisposition(CreationDisposition.Modify), RenderedDisposition(CreationDisposition.Existing));
        Assert.Equal(((int) CreationDisposition.Existing).ToString(), RenderedDisposition(CreationDisposition.Existing));
    }

    private static string RenderedDisposition(CreationDisposition disposition)
    {
        var report = new ReportingEntry { CreationDisposition = disposition, Comment = "c" };
        var frame = new ReportMessage(report).Render(1);
        // The first two bytes of the rendered frame are skipped as non-XML, and a leading byte
        // order mark is trimmed before parsing.
        var xml = XDocument.Parse(TransportParameters.DefaultTxEncoding.GetString(frame, 2, frame.Length - 2).TrimStart('\uFEFF'));
        // A missing root or element throws here and fails the test.
        return xml.Root!.Element("CreationDisposition")!.Value;
    }
}
