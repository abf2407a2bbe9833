namespace vsmPanel.Data
{
	using System;
	using vsmPanel.Transport;

	public class ScheduledAction : DataObject
	{
		public ScheduledAction()
		{
			// No stage until a State attribute is read; without one, reading falls back to Begin|End.
			EventStage = EventStage.Invalid;
			AllowedStage = EventStage.All;
		}

		/// <summary>
		/// Gets or sets the number
		/// </summary>
		public int Number { get; set; }

		/// <summary>
		/// Gets the text
		/// </summary>
		public string Text { get; private set; }
		/// <summary>
		/// Gets the event stage
		/// </summary>
		public EventStage EventStage { get; private set; }

		/// <summary>
		/// Gets the allowed event stages
		/// </summary>
		public EventStage AllowedStage { get; private set; }

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return Text ?? string.Empty;
		}

		public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}

		protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
		{
			base.ReadExpressOverride(node, collector);

			// No State attribute, or one without stage letters, falls back to Begin|End after all
			// attributes are read.
			if (EventStage == EventStage.Invalid)
			{
				//Default-Wert
				EventStage = EventStage.Begin | EventStage.End;
			}
		}

		protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
		{
			switch (node.Id)
			{
				case EExpress.Action:
					ReadAction(node, collector);
					break;

				default:
					return base.ReadExpressContainer(node, collector);
			}

			return true;
		}

		protected override bool ReadExpressAttribute(ExpressNode node)
		{
			switch (node.Id)
			{
				case EExpress.Text:
					Text = node.GetValue<string>();
					break;

				case EExpress.State:
					DecodeStage(node.GetValue<string>());
					break;

				default:
					return base.ReadExpressAttribute(node);
			}

			return true;
		}

		static EventStage GetEventStageForChar(char character)
		{
			// Letters are case-insensitive; an unknown letter adds nothing to the flags.
			return char.ToLowerInvariant(character) switch
			{
				'p' => EventStage.Preroll,
				'b' => EventStage.Begin,
				'e' => EventStage.End,
				'r' => EventStage.Release,
				_ => EventStage.Invalid,
			};
		}

		private void ReadAction(ExpressNode node, IRefreshableCollector collector)
		{
			foreach (var attribute in node)
			{
				ReadExpressAttribute(attribute);
			}
		}

		private void DecodeStage(string stageString)
		{
			if (string.IsNullOrEmpty(stageString))
			{
				//Wenn das Attribut nicht vorhanden ist, gilt alles.
				EventStage = EventStage.Invalid;
				AllowedStage = EventStage.All;
				return;
			}

			// Format is "stages;extra-allowed". Example: "pb;e" gives EventStage Preroll|Begin and
			// AllowedStage Preroll|Begin|End.
			var stages = stageString.Split(';');

			EventStage = EventStage.Invalid;
			if (stages.Length > 0)
			{
				var s = stages[0];
				foreach (char c in s)
				{
					EventStage |= GetEventStageForChar(c);
				}
			}

			// Allowed stages always include the chosen stages; the second part only adds to them.
			AllowedStage = EventStage;

			if (stages.Length > 1)
			{
				var s = stages[1];
				foreach (char c in s)
				{
					AllowedStage |= GetEventStageForChar(c);
				}
			}
		}
	}
}
