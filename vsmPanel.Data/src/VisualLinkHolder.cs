  /*
   * Keeps one VisualLink per reference target RSN and records which links were created or
   * refreshed, so listeners get one notification per update. ReadVisualLink keys each node on its
   * moxaNotiMiPPwnZbud value, or 0 when that value is absent. A new link is created only for a
   * moxaNotiMiP node; other node kinds with an unknown key are dropped. EndUpdate raises
   * OnEntriesUpdate when either list has entries and then resets both lists.
   */
  using global::System.Collections.Generic;
  using global::System.Linq;

  using vsmPanel.Transport;
  using vsmPanel.Lib.Collections;

  using RSN = global::System.UInt64;

  namespace vsmPanel.Data
  {
    public class VisualLinkHolder : ObservableEntryHolder<VisualLink>
    {
      private readonly IDictionary<RSN, VisualLink> _visualLinks = new ReferenceHash<RSN, VisualLink>();
      private List<VisualLink>? _newEntries;
      private List<VisualLink>? _refreshedEntries;

      public void ReadVisualLink(ExpressNode node, IRefreshableCollector collector)
      {
        var rsnNode = node[EExpress.moxaNotiMiPPwnZbud];
        var rsn = rsnNode != null ? rsnNode.GetValue<RSN>() : 0L;
        var visualLink = _visualLinks[rsn];
        if (visualLink == null)
        {
          // This list is created even when the node is then dropped, so EndUpdate may see an empty
          // list and send no notification.
          if (_newEntries == null)
          {
            _newEntries = new List<VisualLink>();
          }
          if (node.Id == EExpress.moxaNotiMiP)
          {
            visualLink = new VisualLink();
          }
          else
          {
            return;
          }
          _visualLinks[rsn] = visualLink;
          _newEntries.Add(visualLink);
        }
        else
        {
          if (_refreshedEntries == null)
          {
            _refreshedEntries = new List<VisualLink>();
          }
          _refreshedEntries.Add(visualLink);
        }

        visualLink.ReadExpress(node, collector);
      }

      public override int EntryCount => _visualLinks.Count;

      public override VisualLink this[RSN rsn] => _visualLinks[rsn];

      public override void Clear()
      {
        _visualLinks.Clear();
      }

      public override void RemoveLocal(IEnumerable<RSN> rsns)
      {
        throw new System.NotImplementedException();
      }

      public override void EndUpdate()
      {
        if ((_newEntries != null && _newEntries.Any()) ||
            (_refreshedEntries != null && _refreshedEntries.Any()))
        {
          // The removed-entries argument is always null here.
          OnEntriesUpdate(new EntriesUpdateEventArgs<VisualLink>(_newEntries, _refreshedEntries, null));
        }

        _newEntries = null;
        _refreshedEntries = null;
      }

      public override IEnumerator<VisualLink> GetEnumerator()
      {
        return _visualLinks.Values.GetEnumerator();
      }
    }
  }
