/*
 * Holds the actions that belong to a RecordingHolder's recording bin. A node whose RSN differs
 * from RecordingBinRsn is ignored; a matching node clears the list and rebuilds it, parsing each
 * Action container into a new ScheduledAction.
 */
namespace vsmPanel.Data
{
	using System;
	using System.Collections.Generic;
	using vsmPanel.Transport;



	public sealed class ScheduledActionHolder : DataObject
	{
		public ScheduledActionHolder(RecordingHolder recording)
		{
			RecordingState = recording;
		}

		public RecordingHolder RecordingState { get; }

		public IEnumerable<ScheduledAction> Actions => _actions;

		public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}

		readonly List<ScheduledAction> _actions = new List<ScheduledAction>();

		protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
		{
			if (node.Rsn == RecordingState.RecordingBinRsn)
			{
				// Clearing before the base read makes each matching node replace the list rather
				// than append to it.
				_actions.Clear();

				base.ReadExpressOverride(node, collector);
			}
		}

		protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
		{
			switch (node.Id)
			{
				case EExpress.Action:
					var a = new ScheduledAction();
					a.ReadExpress(node, collector);
					_actions.Add(a);
					break;

				default:
					return base.ReadExpressContainer(node, collector);
			}

			return true;
		}


	}
}
