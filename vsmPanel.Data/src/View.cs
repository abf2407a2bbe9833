/*
 * Holds a view's source and target signal lists as arrays of signal Rsns, indexed by the position
 * each entry carried in the node. The get methods resolve an Rsn through the owning holder's
 * SignalHolder. Zero stands for "no signal" at every level: a bad index gives 0, and 0 gives a
 * null Signal.
 */
using Lanrotor.Common.Validation;
using System.Linq;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
   public sealed class View : DataObject
   {
      private ulong[] _targets;
      private ulong[] _sources;

      internal View(ViewHolder owner)
      {
         Contract.ArgumentNotNull(owner, nameof(owner));
         Owner = owner;
      }

      public int SourceCount => _sources?.Length ?? 0;

      public int TargetCount => _targets?.Length ?? 0;

      internal ViewHolder Owner { get; }

      public ulong GetSourceRsn(int sourceIndex)
      {
         // Out-of-range or negative indexes, and a list never read, all give 0 instead of
         // throwing.
         return _sources != null && sourceIndex >= 0 && sourceIndex < _sources.Length ? _sources[sourceIndex] : 0UL;
      }

      public ulong GetTargetRsn(int targetIndex)
      {
         return _targets != null && targetIndex >= 0 && targetIndex < _targets.Length ? _targets[targetIndex] : 0UL;
      }

      public Signal GetSource(int sourceIndex)
      {
         ulong signalRsn = GetSourceRsn(sourceIndex);
         // Rsn 0 skips the lookup and gives null, so a gap or bad index never reaches the signal
         // holder.
         return signalRsn > 0 ? Owner.Signals[signalRsn] : null;
      }

      public Signal GetTarget(int targetIndex)
      {
         ulong signalRsn = GetTargetRsn(targetIndex);
         return signalRsn > 0 ? Owner.Signals[signalRsn] : null;
      }

      public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
      {
         return visitor.Visit(this, state);
      }

      protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
      {
         switch (node.Id)
         {
            case EExpress.VIEW_SRC_SIGS:
               _sources = ReadSignalEntries(node);
               break;

            case EExpress.VIEW_TRG_SIGS:
               _targets = ReadSignalEntries(node);
               break;

            default:
               return base.ReadExpressContainer(node, collector);
         }
         return true;
      }

      /// <summary>
      /// Builds an array sized by the node's single ATT_COUNT child. Each VIEW_SIG_ENTRY child is
      /// placed at its own Index, carrying the value of its single SIG_SIGNAL_RSN child. A missing
      /// or repeated child of either kind makes Single throw.
      /// </summary>
      private ulong[] ReadSignalEntries(ExpressNode node)
      {
         var signals = node
            .Where(entryNode => entryNode.Id == EExpress.VIEW_SIG_ENTRY)
            .Select(entryNode => new { entryNode, entryNode.Index })
            .Select(a => new
            {
               a.entryNode,
               signalRsn = a.entryNode.Where(signalNode => signalNode.Id == EExpress.SIG_SIGNAL_RSN)
                                      .Select(signalNode => signalNode.GetValue<ulong>())
                                      .Single()
            })
            .Select(a => new
            {
               signalIndex = a.entryNode.Index,
               a.signalRsn
            });

         int count = node.Where(childNode => childNode.Id == EExpress.ATT_COUNT)
                       .Select(childNode => childNode.GetValue<int>())
                       .Single();
         // A negative count becomes an empty array instead of an exception from the array
         // allocation.
         if (count < 0)
         {
            count = 0;
         }

         ulong[] entries = new ulong[count];
         // The entry query runs only here, after the array exists. Indexes outside the array are
         // dropped and unfilled slots stay 0. For example, count 3 with entries at 0 and 2 gives
         // [rsn0, 0, rsn2].
         signals.Where(signal => signal.signalIndex >= 0 && signal.signalIndex < entries.Length)
                .ForEach(signal => { entries[signal.signalIndex] = signal.signalRsn; });
         return entries;
      }
   }
}
