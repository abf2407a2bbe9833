/*
 * Each label splits at its first newline into title and subtitle, and null gives an empty title.
 * Only adjacent equal titles merge, so the second Cam starts a new group.
 */
using vsmPanel.Presentation.Controls;
using Xunit;

namespace vsmPanel.Tests.PageItems2;

public class ShuffleHeaderTests
{
    [Fact]
    public void TargetLabels_SplitAtFirstNewline_AndAdjacentEqualTitlesShareAGroup()
    {
        var items = HeaderValueParser.GetItems(new[] { "Cam\n1", "Cam\n2\nwide", "Mic", null, "Cam\n3" });
        var groups = HeaderViewModel.GetHierarchicalNames(items)!.ToList();

        Assert.Equal(new[] { "Cam", "Mic", "", "Cam" }, groups.Select(g => g.Title));
        Assert.Equal(new[] { "1", "2\nwide" }, groups[0].SubtitleList);
        Assert.Equal(new[] { "" }, groups[1].SubtitleList);
        Assert.Equal(new[] { "3" }, groups[3].SubtitleList);
    }
}
