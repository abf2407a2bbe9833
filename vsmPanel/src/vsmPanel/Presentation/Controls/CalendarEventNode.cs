using System;
using System.Text;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Lib.Collections.Extensions;

namespace vsmPanel.Presentation.Controls
{
	using Node = ScheduledEvent.Node;

	[INotifyPropertyChanged]
	internal partial class CalendarEventNode : Node
	{
		/// <summary>
		/// Classifies the event against the padded window: Past once the modified postroll end is
		/// before now, Present from preroll begin up to but not including postroll end, Future
		/// otherwise.
		/// </summary>
		internal void TimerUpdate(DateTime now)
		{
			// The 'now' argument is deliberately passed in by the
			// caller to ensure that all the time calcluations are consistent
			// and we aren't at risk of some of the calc's using a different
			// 'now' than others.
			if (ModifiedPostrollEnd < now)
				ExecutionDisposition = EventExecution.Past;
			else if (ModifiedPrerollBegin <= now && ModifiedPostrollEnd > now)
				ExecutionDisposition = EventExecution.Present;
			else
				ExecutionDisposition = EventExecution.Future;
		}

		[ObservableProperty]
		private bool _isSelected;

		/// <summary>
		/// Set only through TimerUpdate, so SetProperty raises a change notification only when the
		/// status actually changes.
		/// </summary>
		private EventExecution _executionDisposition;

		public EventExecution ExecutionDisposition
		{
			get => _executionDisposition;
			private set => SetProperty(ref _executionDisposition, value);
		}
		
		public int AutomationPriority => Event.AutomationPriority;

		public string EventNodeCaption
		{
			get
			{
				// The leading space is part of the caption text; the system nick is shown in
				// parentheses after the name.
				string caption = string.Format(" {0} ({1})", Event.Name, Event.SystemNick);
				// Only the two COP priorities are spelled out in brackets, for example " Show
				// (ABC) [CopProgram] locked".
				if (Event.Priority == ScheduledEvent.EventPriority.CopProgram ||
					Event.Priority == ScheduledEvent.EventPriority.DblCopProgram)
				{
                    caption += string.Format(" [{0}]", Event.Priority);
				}
				if (Event.IsLocked)
				{
					caption += " locked";
				}
				return caption;
			}
		}

		private string _description;

		public string Description
		{
			get
			{
				// Built once and cached; later changes to the event's name, actions or times are
				// not reflected.
				if (_description == null)
				{
					var builder = new StringBuilder();
					var dtConverter = new DateTimeToTimeStringConverter();
					var fullBegin = ModifiedPrerollBegin;					
					var fullEnd = ModifiedPostrollEnd;
					builder.AppendLine(Event.Name);
					builder.AppendLine(Event.SystemNick);
					builder.AppendFormat("{0}-{1} ({2}h)",
						dtConverter.Convert(fullBegin, null),
						dtConverter.Convert(fullEnd, null),
						// The absurd means of computing length of floating point time is to avoid
						// culture/timezone/DST differences.
						dtConverter.Convert(DateTime.Now.Date + ModifiedPrePostDuration, null));
					var actions = Event.Actions;
					if (actions != null && actions.Any())
					{
						// AppendLine with a newline argument adds two line breaks, leaving a blank
						// line before the action list.
						builder.AppendLine(Environment.NewLine);
						actions.ForEach(action => builder.AppendLine(action.Text));
					}
					// Trims every trailing CR and LF character so the text never ends with an
					// empty line.
					_description = builder.ToString().TrimEnd(Environment.NewLine.ToArray());
				}
				return _description;
			}
		}

#region DIPS calculations

		private double _dipsPerHour;

		/// <summary>
		/// Height of the preroll in DIPs, computed from the preroll length and the DIPs per hour.
		/// 
		/// If there is not a preroll, return 0 (i.e. zero height)
		/// If there is a preroll but its height is not above 2, return 2 (DIPs)
		/// Otherwise return the calculated height of the preroll as DIPs.
		/// </summary>
		public double PrerollHeight
		{
			get
			{
				// Hours times DIPs per hour; for example a 15 minute preroll at 120 DIPs per hour
				// gives 30 DIPs.
				double hgt = (Event.Preroll.TotalSeconds / 3600) * _dipsPerHour;
				
				if (hgt == 0)
					return 0;
				
				// Any nonzero height up to 2 is raised to 2 so a very short preroll stays visible.
				if (!(hgt > 2))
					return 2;
				
				return hgt;
			}
		}

		/// <summary>
		/// This Property does the same as the one above
		/// except for the Postroll.
		/// 
		/// If there is not a postroll, return 0 (i.e. zero height)
		/// If there is a postroll but its height is not above 2, return 2 (DIPs).
		/// Otherwise return the calculated height of the postroll as DIPs.
		/// </summary>
		public double PostrollHeight
		{
			get
			{
				double hgt = (Event.Postroll.TotalSeconds / 3600) * _dipsPerHour;

				if (hgt == 0)
					return 0;

				// Any nonzero height up to 2 is raised to 2 so a very short postroll stays
				// visible.
				if (!(hgt > 2))
					return 2;

				return hgt;
			}
		}

#endregion

		/// <summary>
		/// set up the CalendarEventNode to mimic the properties in the Node class that is passed as a parameter
		/// </summary>
		/// <param name="node">The base Node class passed to create the derived CalendarEventNode class</param>
		public CalendarEventNode(Node node, DateTime now, double dipsPerHour) : 
			base(node.Event, node.Begin, node.End, node.Modified, node.HasConflict, node.Occurrence)
		{
			// TimerUpdate needs only the event times, so calling it before _dipsPerHour is
			// assigned does no harm.
			TimerUpdate(now);
			_dipsPerHour = dipsPerHour;
		}
	}
}
