/*
 * Tests S101 framing both ways. WriteMessage turns a message into an escaped frame with a CRC.
 * ReceiveByte rebuilds messages one byte at a time, raising MessageReceived or reporting errors
 * through a callback. The round-trip tests feed a written frame into a second instance.
 */
using vsmPanel.Lib.S101;
using vsmPanel.Lib.Security;
using Xunit;

namespace vsmPanel.Tests.Lib;

public class S101FramingTests
{
    private static (List<byte[]> messages, List<string> errors) Feed(byte[] frame, int length)
    {
        var messages = new List<byte[]>();
        var errors = new List<string>();
        using var framing = new S101_Framing();
        // The message sits one byte into e.Data, so the first byte is skipped and e.Length bytes
        // are taken.
        framing.MessageReceived += (_, e) => messages.Add(e.Data.Skip(1).Take(e.Length).ToArray());
        for (int i = 0; i < length; i++)
        {
            framing.ReceiveByte(frame[i], errors.Add);
        }
        return (messages, errors);
    }

    [Theory]
    [InlineData(new byte[] { 0xFF, 0x81, 0x03 }, new byte[] { 0xFE, 0xFD, 0xDF, 0x81, 0x03, 0xB0, 0xA7, 0xFF })]
    [InlineData(new byte[] { 0xFF, 0x8F, 0x04, 0x01 }, new byte[] { 0xFE, 0xFD, 0xDF, 0x8F, 0x04, 0x01, 0xCE, 0x09, 0xFF })]
    public void WriteMessageFramesEscapesAndAppendsCrc(byte[] message, byte[] expectedFrame)
    {
        using var framing = new S101_Framing();
        // Only the first length bytes of the returned buffer are compared.
        var frame = framing.WriteMessage(message, message.Length, out int length);

        Assert.Equal(expectedFrame, frame.Take(length).ToArray());
    }

    [Fact]
    public void FrameFedBackByteByByteYieldsTheMessage()
    {
        // The message mixes high and low byte values, so the round trip passes through any
        // escaping that WriteMessage applies.
        var message = new byte[] { 0x01, 0xC0, 0xF8, 0xFD, 0xFE, 0xFF, 0x00, 0x7F, 0x20 };
        using var writer = new S101_Framing();
        var frame = writer.WriteMessage(message, message.Length, out int length);

        var (messages, errors) = Feed(frame, length);

        Assert.Empty(errors);
        Assert.Equal(message, Assert.Single(messages));
    }

    [Fact]
    public void CorruptedByteIsRejected()
    {
        var message = new byte[] { 0x01, 0xD1, 0x10, 0x20, 0x30 };
        using var writer = new S101_Framing();
        var frame = writer.WriteMessage(message, message.Length, out int length);
        // Flipping one bit inside the frame must fail the CRC check. No message is raised, and
        // exactly one error is reported.
        frame[3] ^= 0x01;

        var (messages, errors) = Feed(frame, length);

        Assert.Empty(messages);
        Assert.Equal("S101: CRC error!", Assert.Single(errors));
    }

    [Fact]
    public void Crc32IsTheReflectedCcitt32()
    {
        // The register starts at all ones, and CrcCCITT32 folds in one byte per call and returns
        // the new register.
        uint crc = 0xFFFFFFFF;
        foreach (var b in "123456789"u8.ToArray())
        {
            crc = Crc.CrcCCITT32(crc, b);
        }

        // The standard check value 0xCBF43926 before its final complement.
        Assert.Equal(~0xCBF43926u, crc);
    }
}
