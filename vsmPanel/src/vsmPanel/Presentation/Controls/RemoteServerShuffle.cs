using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Dom;
using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Sends the pending crosspoints of a shuffle view page item to the control server: one Take
/// message whose connections list each target with the sources taken for it. The server answers
/// with the new signal states. A source group's request to insert a source after it is sent as an
/// EnterSourceSelectionMode message.
/// </summary>
public class RemoteServerShuffle : IServerShuffle<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>
{
    private readonly ShuffleViewPageItem _pageItem;

    public RemoteServerShuffle(ShuffleViewPageItem pageItem)
    {
        _pageItem = pageItem;
        _pageItem.RequestGroupInsertion += PageItem_RequestGroupInsertion;
    }

    /// <summary>
    /// The panel's context, set by the view once it is loaded; the messages go through it as those
    /// of every other view, and nothing is sent before.
    /// </summary>
    public PanelContext PanelContext { get; set; }

    public void Take(Tuple<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>[] takeArray)
    {
        var message = CreateTakeMessage(_pageItem.Rsn, takeArray);
        PanelContext?.RaiseDispatchRemoteMessage(this, message);
    }

    private void PageItem_RequestGroupInsertion(object sender, ShuffleViewPageItem.RequestGroupInsertionEventArgs e)
    {
        PanelContext?.RaiseDispatchRemoteMessage(this, new ShuffleViewMessage(_pageItem.Rsn, ShuffleViewAction.EnterSourceSelectionMode, e.Head.Rsn));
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
