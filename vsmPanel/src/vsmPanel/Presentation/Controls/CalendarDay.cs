/*
 * Holds one calendar day's date and its event nodes, with change notifications. A periodic
 * TimerUpdate sets the today flag and passes the same time on to the nodes.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Lib.Collections.Extensions;

namespace vsmPanel.Presentation.Controls
{
	internal partial class CalendarDay : ObservableObject
	{
		public CalendarDay(DateTime date,IEnumerable<CalendarEventNode> nodes = null)
		{
			// The time part is dropped so the check in TimerUpdate compares whole days only.
			Date = date.Date;
			Nodes = nodes;
		}

		public DateTime Date { get; }

		[ObservableProperty] private IEnumerable<CalendarEventNode> _nodes;
		private bool _isToday;

		public bool IsToday
		{
			get => _isToday; 
			private set => SetProperty(ref _isToday, value);
		}

		internal void TimerUpdate(DateTime now)
		{
            var oldIsToday = IsToday;
            IsToday = now.Date == Date;
			// Nodes are also updated when the day stops being today, so the previous day's events
			// get one last refresh after midnight.
			if ((IsToday || oldIsToday) && Nodes != null)
			{
				Nodes.ForEach(node => node.TimerUpdate(now));
			}
		}
	}
}
