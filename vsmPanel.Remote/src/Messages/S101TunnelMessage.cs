/*
 * Wraps an already encoded S101 payload in a frame that starts with the identifier byte, D3 and a
 * zero byte, then appends the payload bytes unchanged.
 */
using System.Collections.Generic;

namespace vsmPanel.Remote.Messages
{
    public sealed class S101TunnelMessage : Message
    {
        private readonly byte[] _s101Message;

        public S101TunnelMessage(byte[] s101Message) : base(RemoteMessageHint.S101Tunnel) => _s101Message = s101Message;

        public override byte[] Render(int s101Identifier)
        {
            // The identifier is cast to byte, so only its low eight bits are sent.
            var message = new List<byte> { (byte) s101Identifier, 0xD3, 0 };
            message.AddRange(_s101Message);
            return message.ToArray();
        }
    }
}
