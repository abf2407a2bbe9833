using System;
using vsmPanel.Core;
using vsmPanel.Dom;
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

        public void Send(GenericListActionMessage message)
        {
            var action = (GenericListAction)Enum.Parse(typeof(GenericListAction), message.Action);
            var remoteMessage = new Remote.Messages.GenericListActionMessage(_pageItem.Rsn, message.ColumnId, message.RowId, action, message.Value);
            Kernel.Instance.Connector.WriteMessage(_pageItem.Panel.S101Identifier, new Message[] { remoteMessage });
        }
    }
}
