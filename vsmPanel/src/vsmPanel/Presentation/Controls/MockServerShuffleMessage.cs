/*
 * Stands in for a shuffle server by showing the requested takes in a message box instead of
 * applying them, one line per pair: the target label, a tab, then the source's parent name and
 * label.
 */
using System;
using System.Windows;
using vsmPanel.Dom;

namespace vsmPanel.Presentation.Controls;

public class MockServerShuffleMessage : IServerShuffle<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>
{
    #region IServerShuffle implementation

    public void Take(Tuple<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>[] takeArray)
    {
        string message = string.Empty;
        foreach ((ShuffleViewPageItem.Signal sigA, ShuffleViewPageItem.Signal sigB) in takeArray)
        {
            // Newlines in the target label become dots so each pair stays on one line; each entry
            // is prefixed with a newline, so the text starts with an empty line.
            message = message + ("\n" + $"{sigB.Label.Replace("\n", ".")}\t {sigA.Parent.Name}.{sigA.Label}");
        }

        _ = MessageBox.Show(message, "Pending items");
    }

    #endregion IServerShuffle implementation
}
