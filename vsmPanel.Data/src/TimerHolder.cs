/*
 * Collects the Timer entries found among a node's children, creating one Timer for each
 * TIMER_TIMER child container. A read first empties the collection, so each read replaces the
 * whole set. The list is created only when the first timer is read, which is why every member
 * copes with a null list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
   public class TimerHolder : DataObject, IEntryHolder<Timer>
   {
      private List<Timer> _timers;

      public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
      {
         return visitor.Visit(this, state);
      }

      protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
      {
         // Clearing before the base reads children means timers from an earlier read are not kept
         // beside the new ones.
         Clear();
         base.ReadExpressOverride(node, collector);
      }

      protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
      {
         switch (node.Id)
         {
            case EExpress.TIMER_TIMER:
               ReadTimer(node, collector);
               break;

            default:
               return base.ReadExpressContainer(node, collector);
         }
         return true;
      }

      private void ReadTimer(ExpressNode node, IRefreshableCollector collector)
      {
         if (_timers == null)
         {
            _timers = new List<Timer>();
         }

         Timer timer = new Timer();
         // The child container fills the new timer's properties before the timer is added.
         timer.ReadExpress(node, collector);
         _timers.Add(timer);
      }

      public int EntryCount => _timers?.Count ?? 0;

      public void Clear() => _timers?.Clear();

      public Timer this[ulong rsn]
      {
         // Linear search by Rsn. Returns null when no timer matches or none has been read yet.
         get { return _timers?.Where(timer => timer.Rsn == rsn).FirstOrDefault(); }
      }

      public void RemoveLocal(IEnumerable<ulong> rsns)
      {
         throw new System.NotImplementedException();
      }

      /// <summary>
      /// Falls back to an empty sequence so enumeration works before any timer exists.
      /// </summary>
      public IEnumerator<Timer> GetEnumerator() => _timers?.GetEnumerator() ?? Enumerable.Empty<Timer>().GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
   }
}
