/*
 * Compares reporting nodes by a selected key for sorting, first checking a validity selector so
 * that keys are read only from nodes where it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace vsmPanel.Data.AlarmBinding
{
  class ReportingNodeSortComparer<TKey> : IComparer<ReportingNode>
  {
    private readonly Func<ReportingNode, bool> _isValidSelector;

    private readonly Func<ReportingNode, TKey> _keySelector;

    public ReportingNodeSortComparer(Func<ReportingNode, bool> isValidSelector, Func<ReportingNode, TKey> keySelector)
    {
      _isValidSelector = isValidSelector;
      _keySelector = keySelector;
    }

    public int Compare(ReportingNode x, ReportingNode y)
    {
      // For example, with a Report check, a node without a report against one with a report
      // returns -1, so it comes first in ascending order; two such nodes compare equal and neither
      // key is read.
      var isValidX = _isValidSelector.Invoke(x);
      var isValidY = _isValidSelector.Invoke(y);

      // Order invalid nodes before valid ones
      if (isValidX && !isValidY)
        return 1;
      else if (!isValidX && isValidY)
        return -1;
      else if (!isValidX)
        return 0;

      // Sort by key
      var keyX = _keySelector(x);
      var keyY = _keySelector(y);

      // Use the default comparer (which also supports null values)
      var comparer = Comparer.DefaultInvariant;
      var result = comparer.Compare(keyX, keyY);

      return result;
    }
  }
}
