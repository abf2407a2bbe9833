/*
 * Represents one reporting entry in the alarm reporting list, with its alarm looked up from the
 * kernel by the report's trigger. Nodes form a two-level grouping: assigning TopNode registers the
 * node in the top node's sub-node list. A top node combines the target labels of its sub nodes,
 * and expanding it tells each live sub node to refresh IsTopExpanded. LastChanged tracks the last
 * state change for sorting, Sort orders nodes by a named column through ReportingNodeSortComparer,
 * and ExportXml builds an Alarms XML element.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using System.Xml.Linq;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Extensions;
using vsmPanel.Core;
using vsmPanel.Base;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Transport;
using CommunityToolkit.Diagnostics;

namespace vsmPanel.Data.AlarmBinding
{
  using System;

  public class ReportingNode : Node
  {
    /// <summary>
    /// Sub nodes are held through Ref wrappers; entries whose IsAlive is false are skipped on every
    /// read and pruned when a sub node is removed.
    /// </summary>
    readonly List<Ref<ReportingNode>> _subNodes = new List<Ref<ReportingNode>>();

    /// <summary>
    /// A node without a live top node counts as top-level in IsTopExpanded.
    /// </summary>
    Ref<ReportingNode> _topNode;

    bool _isExpanded;

    /// <summary>
    /// When set, this value replaces the alarm's nuisance flag; null means IsNuisance falls back to
    /// the alarm.
    /// </summary>
    bool? _isNuisance;

    public ReportingNode(ReportingEntry report)
    {
      this.Report = report;

      // An open (infinite) report is stamped with its begin time and a closed one with its end
      // time; without a report, LastChanged stays at the default DateTime.
      if (report != null)
        this.LastChanged = report.IsInfinite ? report.Begin : report.End.Value;
    }

    public DateTime Begin
    {
      get { return Report == null ? DateTime.MinValue : Report.Begin; }
    }

    /// <summary>
    /// Indicate last report state change (including acknowledged, processed, ...)
    /// </summary>
    /// <value>Date/Time of the last report state change</value>
    public DateTime LastChanged
    {
      get;
      set;
    }

    public override string Name
    {
      get { return Report.Name; }
    }

    public override Alarm Alarm
    {
      // Returns null when Report is null, since the trigger is read from it.
      get { return Report == null ? null : Kernel.Instance.Alarms[Report.Trigger]; }
    }

    public override AlarmState State
    {
      get
      {
        return base.State;
      }
      set
      {
        // Update timestamp of last change for sorting
        base.State = value;
        // Every assignment stamps the current time, even when the state does not change.
        this.LastChanged = Time.Instance.Now;
      }
    }

    public DateTime End
    {
      get
      {
        // Open reports end at DateTime.MaxValue, so an ascending sort puts them after all closed
        // ones; a node without a report ends at DateTime.MinValue.
        if (Report != null)
          return Report.IsInfinite ? DateTime.MaxValue : Report.End.Value;
        return DateTime.MinValue;
      }
    }

    public bool IsInfinite
    {
      get { return Report != null && Report.IsInfinite; }
    }

    #region Data binding (node) meta data
    public bool IsExpanded
    {
      get { return _isExpanded; }
      set
      {
        _isExpanded = value;

        // Explicitly notify all child nodes about change of expanded state of top node
        foreach (Ref<ReportingNode> subNodeReference in _subNodes)
        {
          // Sub nodes bind IsTopExpanded to this node's expansion and get no notification of their
          // own, so each live one is told directly.
          if (subNodeReference.IsAlive)
            subNodeReference.Target.OnTopNodeIsExpandedChanged(this, EventArgs.Empty);
        }

        // Explicitly notify about the expanded state from this node (explicitly because get property returns non-constant)
        OnPropertyChanged("IsExpanded");
      }
    }

    public bool IsTopExpanded
    {
      // True for a node without a live top node, so top-level rows always count as expanded; sub
      // nodes follow their top node.
      get { return !_topNode.IsAlive || _topNode.Target.IsExpanded; }
    }

    public string TargetLabel
    {
      get
      {
        // For top nodes the targets of all child nodes are summed up and distincted
        if (_subNodes.Any())
        {
          // Any list entry, live or not, selects this branch, so a node whose sub nodes are all
          // gone yields an empty label instead of its own. For example, live sub nodes with the
          // visible labels A, B and A give "A, B".
          var subNodeTargetLabels = _subNodes
            .Where(subNode => subNode.IsAlive && subNode.Target.Report != null)
            .Select(subNode => new { subNode, targetLabel = subNode.Target.Report.TargetLabel })
            .Where(a => a.targetLabel.IsVisible())
            .Select(a => a.targetLabel)
            .Distinct();

          var targetLabelBuilder = new StringBuilder();
          foreach (var subNodeTargetLabel in subNodeTargetLabels)
          {
            if (targetLabelBuilder.Length > 0)
              targetLabelBuilder.Append(", ");

            targetLabelBuilder.Append(subNodeTargetLabel);
          }

          return targetLabelBuilder.ToString();
        }

        // Use default value
        return Report == null ? string.Empty : Report.TargetLabel;
      }
    }

    public bool HasSubNodes
    {
      get
      {
        return SubNodes.Any();
      }
    }

    public ReportingNode TopNode
    {
      get { return _topNode.Target; }
      // Detaching from the old top node before attaching to the new one keeps a node in at most
      // one sub-node list. Assigning the same top node again removes and re-adds the entry, and
      // assigning null only detaches.
      set
      {
        ReportingNode oldTopNode = _topNode.Target;
        if (oldTopNode != null)
          oldTopNode.RemoveSubNode(this);

        _topNode.Target = value;
        if (value != null)
          value.AddSubNode(this);
      }
    }

    public IEnumerable<ReportingNode> SubNodes
    {
      get
      {
        return _subNodes
          .Where(nodeRef => nodeRef.IsAlive)
          .Select(nodeRef => nodeRef.Target);
      }
    }

    /// <summary>
    /// We will overwrite the Nuisance property because when selecting it without a past state we should not return anything.
    /// </summary>
    public override bool IsNuisance
    {
      get
      {
        if (_isNuisance.HasValue)
          return _isNuisance.Value;

        return base.IsNuisance;
      }
    }

    /// <summary>
    /// Passing null drops the override so IsNuisance reads the alarm again; the notification is
    /// raised on every call.
    /// </summary>
    public void SetNuisance(bool? isNuisance)
    {
      _isNuisance = isNuisance;
      OnPropertyChanged("IsNuisance");
    }
    #endregion

    #region Sort methods
    /// <summary>
    /// Returns a deferred ordering: nothing is sorted until the result is enumerated, and the alarm
    /// column keys repeat the kernel lookup for each comparison.
    /// </summary>
    public static IEnumerable<ReportingNode> Sort(IEnumerable<ReportingNode> nodes, string columnName, bool isDescending)
    {
      // Keys that read Report or Alarm are paired with a validity check, so nodes lacking them are
      // ordered by the comparer without reading the key. An unknown column name sorts newest begin
      // first and ignores isDescending.
      switch (columnName)
      {
        case "begin": nodes = ReportingNode.SortBy(nodes, node => true, node => node.Begin, isDescending); break;
        case "end": nodes = ReportingNode.SortBy(nodes, node => true, node => node.End, isDescending); break;
        case "source": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.SourceLabel, isDescending); break;
        case "target": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.TargetLabel, isDescending); break;
        case "logSignaled": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.LogSignaled, isDescending); break;
        case "alarm": nodes = ReportingNode.SortBy(nodes, node => node.Alarm != null, node => node.Alarm.Name, isDescending); break;
        case "priority": nodes = ReportingNode.SortBy(nodes, node => node.Alarm != null, node => node.Alarm.Priority, isDescending); break;
        case "processing": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.Processed, isDescending); break;
        case "processedBy": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.ProcessedBy, isDescending); break;
        case "acknowledged": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.Acknowledged, isDescending); break;
        case "acknowledgedBy": nodes = ReportingNode.SortBy(nodes, node => node.Report != null, node => node.Report.AcknowledgedBy, isDescending); break;
        default: nodes = nodes.OrderByDescending(node => node.Begin); break;
      }

      return nodes;
    }

    void AddSubNode(ReportingNode node)
    {
      _subNodes.Add(new Ref<ReportingNode>(node));
    }

    void RemoveSubNode(ReportingNode node)
    {
      // Also prunes entries whose IsAlive is false.
      _subNodes.RemoveAll(nodeRef => !nodeRef.IsAlive || nodeRef.Target == node);
    }

    void OnTopNodeIsExpandedChanged(object sender, EventArgs e)
    {
      // Notify about implicit changes
      OnPropertyChanged("IsTopExpanded");
    }

    /// <summary>
    /// Orders by the node itself so the comparer can apply the validity check before reading keys;
    /// descending reverses the comparer, which moves invalid nodes to the end.
    /// </summary>
    static IEnumerable<ReportingNode> SortBy<T>(IEnumerable<ReportingNode> nodes, Func<ReportingNode, bool> isValidSelector, Func<ReportingNode, T> keySelector, bool isDescending)
    {
      if (isDescending)
        return nodes.OrderByDescending(node => node, new ReportingNodeSortComparer<T>(isValidSelector, keySelector));
      return nodes.OrderBy(node => node, new ReportingNodeSortComparer<T>(isValidSelector, keySelector));
    }

    #endregion

    #region XLM Export
    /// <summary>
    /// Only nodes with both an alarm and a report are exported, each as an Alarm element, and dates
    /// are turned into text by the presentation DateTimeConverter.
    /// </summary>
    public static XElement ExportXml(IEnumerable<ReportingNode> nodes)
    {
      var queryReports = new XElement("Alarms");
      var converter = new Presentation.XamlHelpers.DateTimeConverter();
      var comment = new FlowDocument();

      foreach (var node in nodes.Where(n => n.Alarm != null && n.Report != null))
      {
        var xReport = new XElement("Alarm");

        xReport.Add(new XElement("Name", node.Alarm.Name));
        xReport.Add(new XElement("Begin", converter.Convert(node.Begin)));
        xReport.Add(new XElement("LogSignaled", node.Alarm.LogSignaled));
        xReport.Add(new XElement("LogInstructions", node.Alarm.LogInstructions));
        xReport.Add(new XElement("State", node.State.ToString()));
        xReport.Add(new XElement("Source", node.Report.SourceLabel));
        xReport.Add(new XElement("Target", node.Report.TargetLabel));

        // Null content leaves an XElement empty, so every Alarm element carries the same child
        // elements whether or not the report was processed, acknowledged or ended.
        string processing = null;
        string processedBy = null;

        // ProcessedBy is written only together with a processing time; the same holds for
        // AcknowledgedBy below.
        if (node.Report.Processing != null)
        {
          processing = converter.Convert(node.Report.Processing.Value);
          processedBy = node.Report.ProcessedBy;
        }

        xReport.Add(new XElement("ProcessingSince", processing));
        xReport.Add(new XElement("ProcessedBy", processedBy));

        string acknowledged = null;
        string acknowledgedBy = null;

        if (node.Report.Acknowledged != null)
        {
          acknowledged = converter.Convert(node.Report.Acknowledged.Value);
          acknowledgedBy = node.Report.AcknowledgedBy;
        }

        xReport.Add(new XElement("Acknowledged", acknowledged));
        xReport.Add(new XElement("AcknowledgedBy", acknowledgedBy));

        string end = null;
        // Open reports have no end, so End stays empty rather than holding DateTime.MaxValue.
        if (!node.IsInfinite)
          end = converter.Convert(node.End);

        xReport.Add(new XElement("End", end));

        string commentText = null;
        if (node.Report.Comment.IsVisible())
        {
          // Using rich text box to have Rtf parsing, however the flow document is used because we don't want to make the Rtf Parser depend
          // on WPFs Forms and WFPs ListBox is not applicable in this scenario.
          var textRangeComment = new TextRange(comment.ContentStart, comment.ContentEnd);
          // One FlowDocument is reused for all nodes; the comment is loaded as rich text into a
          // range spanning that whole document, and only its plain text is exported.
          WpfUtility.LoadRichText(node.Report.Comment, textRangeComment, TransportParameters.DefaultTxEncoding);
          commentText = textRangeComment.Text;
        }

        xReport.Add(new XElement("Comments", commentText));

        queryReports.Add(xReport);
      }

      return queryReports;
    }
    #endregion
  }
}
