using vsmPanel.Remote.Messages;
using Xunit;

namespace vsmPanel.Tests.Remote;

public sealed class PanelButtonMessageTests
{
    /// <summary>
    /// Indices below 128 take one byte after 0xC0, the release with bit 7 set; larger ones take two
    /// bytes after 0xC1, the release with bit 15 set.
    /// </summary>
    [Theory]
    [InlineData(RemoteMessageHint.Press, 5, new byte[] { 3, 0xC0, 5 })]
    [InlineData(RemoteMessageHint.Release, 5, new byte[] { 3, 0xC0, 0x85 })]
    [InlineData(RemoteMessageHint.Press, 300, new byte[] { 3, 0xC1, 0x2C, 0x01 })]
    [InlineData(RemoteMessageHint.Release, 300, new byte[] { 3, 0xC1, 0x2C, 0x81 })]
    public void RendersPressAndReleaseForms(RemoteMessageHint hint, int index, byte[] expected)
    {
        Assert.Equal(expected, new PanelButtonMessage(hint) { ButtonIndex = index }.Render(3));
    }
}
