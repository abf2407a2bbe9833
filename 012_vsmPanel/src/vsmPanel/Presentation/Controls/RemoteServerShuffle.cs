using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Core;
using vsmPanel.Dom;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Sends the pending crosspoints of a shuffle view page item to the control server: one Take
/// message whose connections list each target with the sources taken for it. The server answers
/// with the new signal states.
/// </summary>
public class RemoteServerShuffle : IServerShuffle<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>
{
    private readonly ShuffleViewPageItem _pageItem;

    public RemoteServerShuffle(ShuffleViewPageItem pageItem)
    {
        _pageItem = pageItem;
    }

    public void Take(Tuple<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>[] takeArray)
    {
        var message = CreateTakeMessage(_pageItem.Rsn, takeArray);
        Kernel.Instance.Connector.WriteMessage(_pageItem.Panel.S101Identifier, new Message[] { message });
    }

    /// <summary>
    /// Groups the (source, target) pairs by target, in the order the targets first appear.
    /// Signals are named by their group's Rsn and their identifier within the group.
    /// </summary>
    public static ShuffleViewMessage CreateTakeMessage(ulong shuffleViewRsn, IEnumerable<Tuple<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>> takeArray)
    {
        var state = takeArray
            .GroupBy(pair => pair.Item2)
            .ToDictionary(
                group => new ShuffleViewMessage.Signal(group.Key.Parent.Rsn, group.Key.Identifier),
                group => group.Select(pair => new ShuffleViewMessage.Signal(pair.Item1.Parent.Rsn, pair.Item1.Identifier)).ToArray());

        return new ShuffleViewMessage(shuffleViewRsn, ShuffleViewAction.Take, state);
    }
}
