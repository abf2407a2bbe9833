/*
 * Timed node contract with begin and end times, preroll- and postroll-adjusted bounds, elapsed,
 * duration and remaining spans, and active or pending state; IComparable gives it an ordering,
 * TimerUpdate is a bool-returning tick, and CreateSearchee yields a SearchNode.
 */
using System;
using System.ComponentModel;

namespace vsmPanel.Presentation.Controls
{
    interface IAutomationNode : IComparable, INotifyPropertyChanged
    {
        System.DateTime Begin { get; }
        System.DateTime End { get; }
        System.DateTime ModifiedPrerollBegin { get; }
        System.DateTime ModifiedPostrollEnd { get; }
        string Title { get; }
        string Comment { get; }
        bool IsActive { get; }
        TimeSpan Elapsed { get; }
        TimeSpan Duration { get; }
        TimeSpan Remaining { get; }
        bool IsPending { get; }
        bool IsActiveOrPending { get; }

        bool TimerUpdate();
        SearchNode CreateSearchee();
    }
}
