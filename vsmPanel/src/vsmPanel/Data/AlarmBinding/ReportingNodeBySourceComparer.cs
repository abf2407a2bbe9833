/*
 * Treats two reporting nodes as duplicates when they share the same report object, or when their
 * reports match on source, type, acknowledged time and processing time and the nodes are in the
 * same state. A node without a report equals only another node without one.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using vsmPanel.Lib;

namespace vsmPanel.Data.AlarmBinding
{
  class ReportingNodeBySourceComparer : IEqualityComparer<ReportingNode>
  {
    public bool Equals(ReportingNode x, ReportingNode y)
    {
      if (x.Report == y.Report)
        return true;

      if (x.Report == null || y.Report == null)
        return false;

      if (x.Report.Source == y.Report.Source
        && x.Report.Type == y.Report.Type
        && x.State == y.State
        && x.Report.Acknowledged == y.Report.Acknowledged
        && x.Report.Processing == y.Report.Processing
      )
        return true;

      return false;
    }

    public int GetHashCode(ReportingNode obj)
    {
      return obj.Report == null
        ? obj.State.GetHashCode()
        : obj.Report.Source.GetHashCode() ^ obj.State.GetHashCode() ^ obj.Report.Type ^ obj.Report.Acknowledged.GetHashCode() ^ obj.Report.Processing.GetHashCode()
      ;
    }
  }
}
