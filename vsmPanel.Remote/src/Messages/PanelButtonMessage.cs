/*
 * Encodes a panel button event as a short binary frame rather than XML. The frame is the
 * identifier byte, then C0 or C1 depending on whether the index needs one byte or two, then the
 * index. For the PanelButtonDown hint the index is sent as-is; for any other hint its top bit is
 * set.
 */
namespace vsmPanel.Remote.Messages
{
    public sealed class PanelButtonMessage : Message
    {
        public PanelButtonMessage(RemoteMessageHint hint) : base(hint)
        {
        }

        public int ButtonIndex { get; set; }

        public override byte[] Render(int s101Identifier)
        {
            byte[] pageButtonDownMessage = null;
            if (Hint == RemoteMessageHint.PanelButtonDown)
            {
                // Indices below 128 fit in seven bits, which leaves the eighth bit free for the
                // flag; for example, index 5 gives C0 05.
                if (ButtonIndex < 128)
                {
                    pageButtonDownMessage = new byte[]
                    {
                        (byte) s101Identifier,
                        0xC0,
                        (byte) ButtonIndex
                    };
                }
                else
                {
                    // The index is sent as two bytes, low byte first; for example, index 300
                    // (0x12C) gives C1 2C 01.
                    pageButtonDownMessage = new byte[]
                    {
                        (byte) s101Identifier,
                        0xC1,
                        (byte) ButtonIndex,
                        (byte) (ButtonIndex >> 8)
                    };
                }
            }
            else
            {
                if (ButtonIndex < 128)
                {
                    // Bit 7 is set on the index; for example, index 5 gives C0 85.
                    pageButtonDownMessage = new byte[]
                    {
                        (byte) s101Identifier,
                        0xC0,
                        (byte) (ButtonIndex | 0x80)
                    };
                }
                else
                {
                    // The flag moves to bit 15; for example, index 300 becomes 0x812C and is sent
                    // as C1 2C 81.
                    var code = ButtonIndex | 0x8000;

                    pageButtonDownMessage = new byte[]
                    {
                        (byte) s101Identifier,
                        0xC1,
                        (byte) code,
                        (byte) (code >> 8)
                    };
                }
            }
            return pageButtonDownMessage;
        }
    }
}
