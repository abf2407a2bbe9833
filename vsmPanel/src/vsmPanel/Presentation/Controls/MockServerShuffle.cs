/*
 * Stands in for a shuffle server by applying each requested take directly to the page item. For
 * each pair, the matching target signal gets a new source built from the first signal's parent Rsn
 * and identifier and the configured ResponseState.
 */
using System;
using System.Linq;
using vsmPanel.Dom;

namespace vsmPanel.Presentation.Controls;

public class MockServerShuffle : IServerShuffle<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>
{
    public ShuffleViewPageItem.SignalState ResponseState { get; set; }
    public ShuffleViewPageItem PageItem { get; set; }

    public void Take(Tuple<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>[] takeArray)
    {
        foreach (var (sigA, sigB) in takeArray)
        {
            // PageItem must be set before Take is called; a pair whose target is not among the
            // page's target signals is skipped without error.
            var targetSignal = PageItem.Targets.Signals.FirstOrDefault(t => t == sigB);
            if (targetSignal != null)
                targetSignal.Source = new ShuffleViewPageItem.SignalSource(sigA.Parent.Rsn, sigA.Identifier, ResponseState);
        }
    }
}
