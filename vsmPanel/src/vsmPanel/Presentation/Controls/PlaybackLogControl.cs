/*
 * AutomationNode wraps a scheduled event node with a display color and derives its timing state
 * (active, pending, elapsed, remaining, time until begin) from the shared clock on every read. A
 * periodic caller invokes TimerUpdate, which latches the active flag and raises PropertyChanged so
 * bindings read those values again. CompareTo orders nodes by preroll begin, then by postroll end,
 * then by title. CreateSearchee turns a node into a SearchNode of display strings through the XAML
 * converters. SearchNode raises a change notification only when its Mode changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using vsmPanel.Base;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.XamlHelpers;

namespace vsmPanel.Presentation.Controls;

public sealed class AutomationNode : Data.ScheduledEvent.Node, IAutomationNode
{
	// Remember if IsActive was true during our last update for cycling state events to work
	private bool _isMarkedActive;
	/// <summary>
	/// Caches the previous occurrence found by IsPending, so later reads can skip the
	/// OccurrencesBefore search once this holds a value.
	/// </summary>
	private Unit<Data.ScheduledEvent.Node> _previousNode = Unit<Data.ScheduledEvent.Node>.None;

	public AutomationNode(Data.ScheduledEvent.Node baseNode, ColorArgb eventColor) : base(baseNode.Event, baseNode.Begin, baseNode.End, baseNode.Modified, baseNode.HasConflict, baseNode.Occurrence)
	{
		EventColor = eventColor;
	}

	/// <summary>
	/// With no event, Title and Comment read as empty strings, FirstAction as null and
	/// HasMultipleActions as false.
	/// </summary>
	public AutomationNode(DateTime begin, DateTime end) : base(null, begin, end, null, false, null)
	{
	}

	public ColorArgb EventColor { get; }

	public string Title => Event == null ? string.Empty : Event.Name;

	public string Comment => Event == null ? string.Empty : Event.Comment;

	public string FirstAction => Event == null ? null : Event.Actions.FirstOrDefault()?.Text;

	public bool HasMultipleActions => Event != null && Event.Actions.HasMultiple();

	public bool IsActive
	{
		// The latched flag keeps the node active after its window closes, until the next
		// TimerUpdate resets the flag from InternalIsActive.
		get => _isMarkedActive || InternalIsActive;
		set => throw new NotSupportedException();
	}

	// Between ModifiedPrerollBegin and ModifiedPostrollEnd, so also pre and post roll time
	public TimeSpan Elapsed
	{
		get
		{
			// We do not need to update this, instead since we update at an interval, we cal Elapsed when retriving, meaning its always up to date
			var elapsed = Time.Instance.Now - ModifiedPrerollBegin;
			// The value is clamped to the range zero to Duration; for a 10:00:00 to 10:05:00
			// window, a now of 10:07 gives 5 minutes and a now of 09:59 gives zero. Unlike
			// IsActive, this uses the unrounded time.
			if (elapsed > Duration)
			{
				return Duration;
			}
			return elapsed < TimeSpan.Zero ? TimeSpan.Zero : elapsed;
		}
		set => throw new NotSupportedException();
	}

	// Time between now and beginning of ModifiedPrerollBegin
	public TimeSpan TimeUntilBegin
	{
		get
		{
			// We do not need to update this, instead since we update at an interval, we cal TimeUntilBegin when retriving, meaning its always up to date
			var now = Time.Instance.Now;
			// This turns negative once the preroll has begun.
			return ModifiedPrerollBegin - now;
		}
	}

	// Total duration, from begin to end, including pre and post roll time
	public TimeSpan Duration
	{
		get => ModifiedPostrollEnd - ModifiedPrerollBegin;
		set => throw new NotSupportedException();
	}

	public TimeSpan Remaining
	{
		// Because Elapsed is clamped, this falls from Duration to zero across the window.
		get => Duration - Elapsed;
		set => throw new NotSupportedException();
	}

	public bool IsPending
	{
		get
		{
			if (!IsActive)
			{
				// So that we turn gray when time wanders off between events
				var now = vsmPanel.Lib.Tools.RoundTimeToClosestSecond(Time.Instance.Now);
				// The node is pending only if it is inactive, begins in the future, and the
				// previous occurrence of the same event is missing, running now, or already over.
				if (ModifiedPrerollBegin > now)
				{
					// We don't know the order of events at the same time
					Data.ScheduledEvent.Node previousOccurrence;
					if (_previousNode.HasValue)
					{
						previousOccurrence = _previousNode.Value;
					}
					else
					{
						// Subtracting one tick keeps the search from returning the occurrence that
						// starts exactly at this node's Begin.
						previousOccurrence = Event?.OccurrencesBefore(Begin.AddTicks(-1)).FirstOrDefault();
						_previousNode = Unit.ToUnit(previousOccurrence);
					}

					// The && binds tighter than the ||. For example, a previous run ending at
					// 09:00, this node starting at 10:00 and a now of 09:30 give true.
					if (previousOccurrence == null || previousOccurrence.ModifiedPrerollBegin < now && previousOccurrence.ModifiedPostrollEnd > now ||
						previousOccurrence.ModifiedPostrollEnd < now)
					{
						return true;
					}
				}
			}
			return false;
		}
		set => throw new NotSupportedException();
	}

	public bool IsActiveOrPending
	{
		get => IsActive || IsPending;
		set => throw new NotSupportedException();
	}

	private bool InternalIsActive
	{
		get
		{
			var now = vsmPanel.Lib.Tools.RoundTimeToClosestSecond(Time.Instance.Now);
			return now >= ModifiedPrerollBegin && now <= ModifiedPostrollEnd;
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	public bool TimerUpdate()
	{
		// Set writes the current activity into the latch, and its result is returned as changed.
		var changed = vsmPanel.Lib.Tools.Set(ref _isMarkedActive, InternalIsActive);
		// These notifications are raised on every call, not only on change, because the time
		// values move on each tick.
		OnPropertyChanged(nameof(IsPending));
		OnPropertyChanged(nameof(IsActive));
		OnPropertyChanged(nameof(IsActiveOrPending));
		OnPropertyChanged(nameof(Elapsed));
		OnPropertyChanged(nameof(Remaining));
		OnPropertyChanged(nameof(TimeUntilBegin));
		return changed;
	}

	public override int CompareTo(Data.ScheduledEvent.Node other)
	{
		// The argument contract rejects any node that does not implement IAutomationNode.
		Lanrotor.Common.Validation.Contract.Argument(other is IAutomationNode, "other does not implement IAutomationNode");
		var entry = other as IAutomationNode;
		if (ModifiedPrerollBegin > entry.ModifiedPrerollBegin)
		{
			return 1;
		}
		else if (ModifiedPrerollBegin < entry.ModifiedPrerollBegin)
		{
			return -1;
		}
		else if (ModifiedPostrollEnd < entry.ModifiedPostrollEnd)
		{
			return 1;
		}
		else if (ModifiedPostrollEnd > entry.ModifiedPostrollEnd)
		{
			return -1;
		}
		else
		{
			// On a full time tie, titles are compared ignoring case.
			return string.Compare(Title, entry.Title, true);
		}
	}

	public SearchNode CreateSearchee()
	{
		var dateConverter = new DateTimeToDateStringConverter();
		var timeConverter = new DateTimeToTimeStringConverter();
		var durationConverter = new TimeSpanToStringConverter();

		var actionsBuffer = new StringBuilder();
		// Each action's text goes on its own line; with no event, Actions stays empty.
		Event?.Actions.ForEach(action => actionsBuffer.AppendLine(action.Text));

		return new SearchNode
		{
			Date = dateConverter.Convert(ModifiedPrerollBegin, typeof(string), null, global::System.Globalization.CultureInfo.CurrentUICulture) as string,
			Begin = timeConverter.Convert(ModifiedPrerollBegin, typeof(string), null, global::System.Globalization.CultureInfo.CurrentUICulture) as string,
			Duration = durationConverter.Convert(Remaining, typeof(string), null, global::System.Globalization.CultureInfo.CurrentUICulture) as string,
			End = timeConverter.Convert(ModifiedPostrollEnd, typeof(string), null, global::System.Globalization.CultureInfo.CurrentUICulture) as string,
			Title = Title,
			Comment = Comment,
			Actions = actionsBuffer.ToString()
		};
	}

	private void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	DateTime IAutomationNode.Begin => Begin;

	DateTime IAutomationNode.End => End;

	DateTime IAutomationNode.ModifiedPrerollBegin => ModifiedPrerollBegin;

	DateTime IAutomationNode.ModifiedPostrollEnd => ModifiedPostrollEnd;
}

public sealed class SearchNode : INotifyPropertyChanged
{
	/// <summary>
	/// Only Mode raises PropertyChanged; the plain string properties do not notify when set.
	/// </summary>
	private SearchMode _searchMode;
	public string Title { get; set; }
	public string Comment { get; set; }
	public string Date { get; set; }
	public string Begin { get; set; }
	public string Duration { get; set; }
	public string End { get; set; }
	public string Actions { get; set; }

	public SearchMode Mode
	{
		get => _searchMode;
		set
		{
			_searchMode = value;
			OnPropertyChanged(nameof(Mode));
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
