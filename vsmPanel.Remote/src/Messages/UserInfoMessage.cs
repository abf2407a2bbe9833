/*
 * Identifies the panel user, under the UserInfo hint, as an empty Panel element with Computer,
 * User, Domain and Identifier attributes.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> containing information for automation
    /// </summary>
    public sealed class UserInfoMessage : XmlMessage
    {
        private string _domain;
        private string _hostname;
        private int _panelIdentifier;

        /// <summary>
        /// Parameter order differs from attribute order; username goes to User and hostname goes to
        /// Computer.
        /// </summary>
        public UserInfoMessage(string username, int panelIdentifier, string domain, string hostname)
                : base(RemoteMessageHint.UserInfo)
        {
            _domain = domain;
            UserInfo = username;
            _hostname = hostname;
            _panelIdentifier = panelIdentifier;
        }

        /// <summary>
        /// Only the user name is exposed; the other values stay private.
        /// </summary>
        public string UserInfo { get; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Panel");
            writer.WriteAttributeString("Computer", _hostname);
            writer.WriteAttributeString("User", UserInfo);
            writer.WriteAttributeString("Domain", _domain);
            writer.WriteAttributeString("Identifier", _panelIdentifier.ToString());
            writer.WriteEndElement();
        }
    }
}
