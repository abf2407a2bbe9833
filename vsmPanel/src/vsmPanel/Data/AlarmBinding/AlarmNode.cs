/*
 * Wraps one Alarm as a Node for alarm binding, keeping the alarm given at construction and taking
 * its name from it. When the alarm's IsNuisance is set, the background colour, foreground colour
 * and blinking ignore the current State and are read from the alarm's Inactive state info. The
 * node falls back to the Node base rules when the alarm is not a nuisance or has no Inactive info.
 * IsOn is decided by Alarm.IsPopup rather than by the base IsOn check.
 */
using System.Windows.Media;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;
namespace vsmPanel.Data.AlarmBinding
{
  using System.Diagnostics.CodeAnalysis;

  public class AlarmNode : Node
  {
    #region Constructors
    public AlarmNode(Alarm alarm)
    {
      this.Alarm = alarm;
    }
    #endregion

    #region Properties

    public override Alarm Alarm
    {
      get;
    }

    public override string Name
    {
      // A node built without an alarm gets an empty name.
      get { return this.Alarm == null ? string.Empty : this.Alarm.Name;}
    }

    /// <returns>
    /// True if the alarm state equals specific states.
    /// </returns>
    public override bool IsOn
    {
      get
      {
        return Alarm.IsPopup(this.Alarm, this.State, this.Report);
      }
    }

    public override Color BackgroundColor
    {
      get
      {
        // Special behaviour for nuisance
        if (Alarm != null && Alarm.IsNuisance)
        {
          AlarmStateInfo info = Alarm.GetStateInfo(AlarmState.Inactive);
          if (info != null)
          {
            // The blink colour shows while IsBlinkOn is false, so the nuisance colour alternates
            // only when the Inactive info defines a background blink colour.
            if (info.BackgroundColorBlink != null && !IsBlinkOn)
              return info.BackgroundColorBlink.Value.ToColor();
            return info.BackgroundColor.ToColor();
          }
        }
        return base.BackgroundColor;
      }
    }

    public override Color ForegroundColor
    {
      get
      {
        // Special behaviour for nuisance
        if (Alarm != null && Alarm.IsNuisance)
        {
          AlarmStateInfo info = Alarm.GetStateInfo(AlarmState.Inactive);
          if (info != null)
          {
            if (info.ForegroundColorBlink != null && !IsBlinkOn)
              return info.ForegroundColorBlink.Value.ToColor();
            return info.ForegroundColor.ToColor();
          }
        }
        return base.ForegroundColor;
      }
    }

    public override bool IsBlinking
    {
      get
      {
        if (this.Alarm != null && this.Alarm.IsNuisance)
        {
          AlarmStateInfo info = this.Alarm.GetStateInfo(AlarmState.Inactive);

          // Only the background blink colour counts here; a foreground blink colour alone leaves
          // the answer to the base rule.
          if (info != null && info.BackgroundColorBlink != null)
          {
            return true;
          }
        }

        return base.IsBlinking;
      }
    }
    #endregion

    #region Data binding (node) meta data

    public bool HasAlarm
    {
      get
      {
        return this.Alarm != null;
      }
    }

    /// <returns>
    /// True if associated alarm has nuisance behavior enabled.
    /// </returns>
    public bool IsNuisanceEnabled
    {
      get
      {
        return this.Alarm != null && this.Alarm.IsNuisanceEnabled;
      }
    }
    #endregion
  }
}
