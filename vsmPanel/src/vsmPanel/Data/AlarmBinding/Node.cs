/*
 * Holds the state shared by the alarm and reporting nodes that the alarm binding UI shows: an
 * alarm state, a blink phase and a reporting entry. Colours and blinking are worked out on each
 * read from the alarm's per-state info. The State and IsBlinkOn setters raise change notifications
 * for those derived properties so that bound views repaint. Subclasses supply Name and Alarm, and
 * the CommunityToolkit source generator builds the Report property from the annotated field.
 */
using CommunityToolkit.Diagnostics;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Base;
using vsmPanel.Lib.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data.AlarmBinding
{
  // NOTE: This is in here because alarm binding UI acts as if this is an alarm, instead of having seperate alarms and alarm reporting, to select again alarm-or-reporting elements.
  public abstract partial class Node : ObservableObject
  {
    /// <summary>
    /// New nodes start inactive until State is assigned.
    /// </summary>
    AlarmState _state = AlarmState.Inactive;

    /// <summary>
    /// Starts in the on phase, so the regular colours show until the phase is switched off.
    /// </summary>
    private bool _isBlinkOn = true;

    #region Abstract properties and methods

    /// <summary>
    /// Name of node.
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Associated alarm.
    /// </summary>
    /// <value>Associated alarm.</value>
    public abstract Alarm Alarm { get; }
    #endregion

    public virtual bool IsOn
    {
      get
      {
        return Alarm == null ? false : Alarm.IsOn(Alarm, this._state, Report);
      }
    }

    #region Abstract properties and methouds

    public virtual AlarmState State
    {
      get
      {
        return _state;
      }
      set
      {
        SetProperty(ref _state, value);

        // Outside blinking states the phase is parked at off, so the next phase change starts from
        // off.
        if (!IsBlinking)
        {
          IsBlinkOn = false; // Default value
        }

        // These notifications fire even when the assigned state equals the current one, so
        // reassigning a state forces every bound colour and flag to refresh.
        OnPropertyChanged("BackgroundColor");
        OnPropertyChanged("ForegroundColor");
        OnPropertyChanged("SignaledBackgroundColor");
        OnPropertyChanged("State");
        OnPropertyChanged("IsOn");
        OnPropertyChanged("Name");
        OnPropertyChanged("IsAcknowledged");
      }
    }

    public virtual Color BackgroundColor
    {
      get
      {
        if (Alarm == null)
          return Colors.White;
        else
        {
          // Reading the colour also moves an acknowledged node out of ActiveAcknowledged, to
          // Active when the report is infinite and to Inactive otherwise. That assignment runs the
          // State setter and its notifications before the colour is looked up for the new state.
          if (State == AlarmState.ActiveAcknowledged)
          {
            if (IsAcknowledged)
              State = Report != null && Report.IsInfinite ? AlarmState.Active : AlarmState.Inactive;
          }
          AlarmStateInfo info = Alarm.GetStateInfo(State);
          if (info == null)
            return Colors.White;
          else if (info.BackgroundColorBlink != null && !IsBlinkOn)
            return info.BackgroundColorBlink.Value.ToColor();
          else
            return info.BackgroundColor.ToColor();
        }
      }
    }

    public virtual Color ForegroundColor
    {
      get
      {
        AlarmStateInfo info = Alarm == null ? null : Alarm.GetStateInfo(State);
        if (info == null)
          return Colors.Black;
        else if (info.ForegroundColorBlink != null && !IsBlinkOn)
          return info.ForegroundColorBlink.Value.ToColor();
        else
          return info.ForegroundColor.ToColor();
      }
    }

    /// <summary>
    /// Always reads the Active state's info, whatever the current State, so the signalled colour
    /// can be shown while the node is in another state.
    /// </summary>
    public virtual Color SignaledBackgroundColor
    {
      get
      {
        // Explicit get signaled color.
        AlarmStateInfo info = Alarm == null ? null : Alarm.GetStateInfo(AlarmState.Active);
        if (info == null)
          return Colors.White;
        else if (info.BackgroundColorBlink != null && !IsBlinkOn)
          return info.BackgroundColorBlink.Value.ToColor();
        else
          return info.BackgroundColor.ToColor();
      }
    }

    public virtual bool IsBlinking
    {
      get
      {
        if (Alarm == null)
          return false;
        else
        {
          AlarmState state = State;
          AlarmStateInfo info = Alarm.GetStateInfo(state);
          if (info == null)
            return false;
          else if (info.BackgroundColorBlink != null)
            return true;
          else if (state != AlarmState.ActiveAcknowledged)
            return false;
          else
          {
            // An ActiveAcknowledged state without its own blink colour still blinks when the
            // Active state defines one.
            info = Alarm.GetStateInfo(AlarmState.Active);
            return info == null ? false : info.BackgroundColorBlink != null;
          }
        }
      }
    }

    public bool IsBlinkOn
    {
      get
      {
        return _isBlinkOn;
      }
      set
      {
        // SetProperty returns false for an unchanged value, so colour notifications fire only on a
        // real phase change and only while the node is blinking.
        if (SetProperty(ref _isBlinkOn, value))
        {
          if (IsBlinking)
          {
            OnPropertyChanged("IsBlinkOn");
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("ForegroundColor");
            OnPropertyChanged("SignaledBackgroundColor");
          }
        }
      }
    }
    #endregion

    #region Report Binding Meta-Data

    public bool IsAcknowledged
    {
      get
      {
        return Report != null && Report.IsAcknowledged;
      }
    }

    /// <returns>
    /// True if the node has an alarm and its nuisance behavior is enabled.
    /// </returns>
    public virtual bool IsNuisance
    {
      get
      {
        return Alarm == null ? false : Alarm.IsNuisance;
      }
    }

    /// <summary>
    /// Assigning a report does not notify the colour properties; they refresh on the next State or
    /// blink phase change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOn))]
    [NotifyPropertyChangedFor(nameof(IsAcknowledged))]
    ReportingEntry _report;
    #endregion
  }
}
