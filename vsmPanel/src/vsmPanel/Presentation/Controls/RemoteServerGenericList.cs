using System;
using vsmPanel.Dom;
using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Sends the actions on a generic list page item (cell clicks, edited values) to the control
    /// server as GenericListAction messages addressed to that page item.
    /// </summary>
    public class RemoteServerGenericList : IServerGenericList
    {
        private readonly PageItem _pageItem;

        public RemoteServerGenericList(PageItem pageItem)
        {
            _pageItem = pageItem;
        }

        /// <summary>
        /// The panel's context, set by the view once it is loaded; the messages go through it as
        /// those of every other view, and nothing is sent before.
        /// </summary>
        public PanelContext PanelContext { get; set; }

        public void Send(GenericListActionMessage message)
        {
            var action = (GenericListAction)Enum.Parse(typeof(GenericListAction), message.Action);
            var remoteMessage = new Remote.Messages.GenericListActionMessage(_pageItem.Rsn, message.ColumnId, message.RowId, action, message.Value);
            PanelContext?.RaiseDispatchRemoteMessage(this, remoteMessage);
        }
    }
}
