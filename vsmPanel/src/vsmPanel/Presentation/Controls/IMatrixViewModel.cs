/*
 * Matrix contract with source labels, an expand state, and separate read-only lists of confirmed
 * and pending items; AddPendingItem takes x and y, while GetConfirmedPendingPair takes only x and
 * returns two items.
 */
using System;
using System.Collections.Generic;

namespace vsmPanel.Presentation.Controls
{
    public interface IMatrixViewModel : ICountColumnViewModel
    {
        int SourceCount { get; }
        string SourceName { get; }
        bool IsExpanded { get; set; }
        IEnumerable<string> SourceLabels { get; }
        IReadOnlyList<IMatrixItemViewModel> ConfirmedItemList { get; }
        IReadOnlyList<IMatrixItemViewModel> PendingItemList { get; }
        IMatrixItemViewModel AddPendingItem(int x, int y);
        Tuple<IMatrixItemViewModel, IMatrixItemViewModel> GetConfirmedPendingPair(int x);
    }
}
