/*
 * Base class for remote messages: it holds a hint naming the message kind and renders the message
 * to bytes for a given S101 identifier.
 */
namespace vsmPanel.Remote.Messages
{
    public abstract class Message
    {
        public Message(RemoteMessageHint hint) => Hint = hint;

        public RemoteMessageHint Hint { get; protected set; }

        public abstract byte[] Render(int s101Identifier);
    }
}
