/*
 * Keeps the View objects keyed by Rsn and gives each one this holder as owner, so views resolve
 * signal Rsns through the SignalHolder passed in. ReadView creates or refreshes a view and queues
 * it as new or refreshed. EndUpdate then raises one update event for the whole batch, so reads
 * must finish before EndUpdate is called.
 */
using Lanrotor.Common.Validation;
using System.Collections.Generic;
using vsmPanel.Lib.Collections;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
   public sealed class ViewHolder : ObservableEntryHolder<View>
   {
      private readonly IDictionary<ulong, View> _views = new ReferenceHash<ulong, View>();
      private List<View> _newEntries = new List<View>();
      private List<View> _refreshedEntries = new List<View>();

      public ViewHolder(SignalHolder signals)
      {
         Contract.ArgumentNotNull(signals, nameof(signals));
         Signals = signals;
      }

      internal SignalHolder Signals { get; }

      public void ReadView(ExpressNode node, IRefreshableCollector collector)
      {
         // Always postpone published events until we have read all node data, because the data children may already have been fetched in local memory.
         ulong viewRsn = node.Rsn;
         // A null lookup result is taken to mean the Rsn is unknown, so a new view is created and
         // stored.
         View view = _views[viewRsn];

         if (view == null)
         {
            view = new View(this);
            _views[viewRsn] = view;
            _newEntries.Add(view);
         }
         else
         {
            // A view created earlier in the same batch and read again lands in both lists.
            _refreshedEntries.Add(view);
         }

         view.ReadExpress(node, collector);
      }

      public override View this[ulong rsn]
      {
         get { return _views[rsn]; }
      }

      public override int EntryCount
      {
         get { return _views.Count; }
      }

      public override void Clear()
      {
         _views.Clear();
      }

      public override void RemoveLocal(IEnumerable<ulong> rsns)
      {
         throw new System.NotImplementedException();
      }

      public override IEnumerator<View> GetEnumerator()
      {
         return _views.Values.GetEnumerator();
      }

      public override void EndUpdate()
      {
         // No event is raised for an empty batch. The lists are replaced, not cleared, so the
         // lists handed to the event are not refilled by the next batch.
         if (_newEntries.Count > 0 || _refreshedEntries.Count > 0)
         {
            OnEntriesUpdate(new EntriesUpdateEventArgs<View>(_newEntries, _refreshedEntries, null));
            _newEntries = new List<View>();
            _refreshedEntries = new List<View>();
         }
      }
   }
}
