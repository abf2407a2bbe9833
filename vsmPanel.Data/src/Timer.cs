/*
 * Holds a display timer's settings as read from protocol nodes and turns them into a signed second
 * count, a formatted string and a blink flag. ReadExpressAttribute fills the properties one node
 * at a time. Update is then polled with the caller's last shown value and reports output only when
 * that value changes. The elapsed time is the current second count minus TimerReference plus
 * TimerBase. A zero TimerReference freezes the display at TimerBase.
 */
using System;
using vsmPanel.Base;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
   public sealed class Timer : DataObject
   {
      public ulong ButtonRsn { get; set; }

      public bool IsClockSync { get; private set; }

      public bool IsDownCounter { get; private set; }

      public bool IsUpCounter { get; private set; }

      /// <summary>
      /// Stored in whole seconds, and zero means no running reference, so Update shows TimerBase
      /// unchanged.
      /// </summary>
      public long TimerReference { get; private set; }

      public long TimerBase { get; private set; }

      public string Format { get; private set; }

      public int BlinkAt { get; private set; }

      public int FontSize { get; private set; }

      public int Alignment { get; private set; }

      /// <summary>
      /// Copies FontSize and Alignment out and leaves all other work to the four-output overload,
      /// including its return value.
      /// </summary>
      public bool Update(ref long lastDisplayedTime, out string timeString, out TimeSpan? timeSpan, out bool? isBlinking, out int fontSize, out int alignment)
      {
         fontSize = FontSize;
         alignment = Alignment;
         return Update(ref lastDisplayedTime, out timeString, out timeSpan, out isBlinking);
      }

      /// <summary>
      /// Returns true and fills the outputs only when the computed second count differs from
      /// lastDisplayedTime, which it then updates. When it returns false, all three outputs stay
      /// null.
      /// </summary>
      public bool Update(ref long lastDisplayedTime, out string timeString, out TimeSpan? timeSpan, out bool? isBlinking)
      {
         isBlinking = null;
         timeString = null;
         timeSpan = null;

         long currentTime = Time.Instance.CurrentSeconds;

         // Example: TimerBase -60 with the current count 20 seconds past TimerReference gives -40.
         // Seventy seconds past gives 10, which is cut back to 0 unless IsUpCounter is set.
         if (TimerReference != 0)
         {
            currentTime -= TimerReference;
            currentTime += TimerBase;

            if (currentTime > 0 && !IsUpCounter)
            {
               currentTime = 0;
            }
         }
         else
         {
            currentTime = TimerBase;
         }

         if (currentTime != lastDisplayedTime)
         {
            lastDisplayedTime = currentTime;
            // Built before the sign is stripped, so timeSpan keeps the negative value while the
            // string is made from the magnitude plus a "-" prefix.
            timeSpan = new TimeSpan(currentTime * TimeSpan.TicksPerSecond);

            string sign = string.Empty;

            if (currentTime < 0)
            {
               currentTime = -currentTime;
               sign = "-";
            }

            TimeSpan time = new TimeSpan(currentTime * TimeSpan.TicksPerSecond);
            string format = Format;

            // Any nonzero hour part forces the format to "HHMMSS". That matches no case, so the
            // default TimeSpan text is used, e.g. 3725 seconds gives "01:02:05".
            if (time.Hours > 0)
            {
               if (time.Hours > 99)
               {
                  time = new TimeSpan(99, time.Minutes, time.Seconds);
               }

               format = "HHMMSS";
            }

            if (BlinkAt != 0)
            {
               // Compared with the sign restored. With BlinkAt -10: -10 blinks, -30 gives false,
               // and -5 leaves isBlinking null.
               int timeSeconds = (int)time.TotalSeconds;

               if (sign != string.Empty)
               {
                  timeSeconds = -timeSeconds;
               }

               if (timeSeconds == BlinkAt)
               {
                  isBlinking = true;
               }
               else if (timeSeconds < BlinkAt || timeSeconds >= 0)
               {
                  isBlinking = false;
               }
            }

            switch (format)
            {
               case "MMSS":
                  timeString = string.Format("{0}{1:00}:{2:00}", sign, time.Minutes, time.Seconds);
                  break;

               // Under ten minutes this shows the total seconds as three digits, e.g. 7 gives
               // "007" and 125 gives "125". From ten minutes on it uses the MMSS layout.
               case "SSS":
                  if (time.Minutes < 10)
                  {
                     timeString = string.Format("{0}{1:000}", sign, (int)time.TotalSeconds);
                  }
                  else
                  {
                     goto case "MMSS";
                  }
                  break;

               default:
                  // TimeSpan's standard text, which adds a day prefix such as "1.01:00:00" once
                  // the span reaches a day.
                  timeString = string.Format("{0}{1}", sign, time);
                  break;
            }

            return true;
         }

         return false;
      }

      public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
      {
         return visitor.Visit(this, state);
      }

      protected override bool ReadExpressAttribute(ExpressNode node)
      {
         switch (node.Id)
         {
            case EExpress.BUTTON_RSN:
               ButtonRsn = node.GetValue<ulong>();
               break;

            case EExpress.TIMER_IS_CLOCK_SYNC:
               IsClockSync = node.GetValue<bool>();
               break;

            case EExpress.TIMER_IS_DOWN_COUNTER:
               IsDownCounter = node.GetValue<bool>();
               break;

            case EExpress.TIMER_IS_UP_COUNTER:
               IsUpCounter = node.GetValue<bool>();
               break;

            case EExpress.TIMER_REFERENCE:
               // The node value is divided by TicksPerSecond, with integer division, so fractions
               // of a second are dropped.
               TimerReference = node.GetValue<long>() / TimeSpan.TicksPerSecond;
               break;

            case EExpress.TIMER_BASE:
               TimerBase = node.GetValue<int>();
               break;

            case EExpress.TIMER_FORMAT:
               Format = node.GetValue<string>();
               break;

            case EExpress.TIMER_BLINK_AT:
               BlinkAt = node.GetValue<int>();
               break;

            case EExpress.ALM_FONT_SIZE:
               FontSize = node.GetValue<int>();
               break;

            case EExpress.TIMER_ALIGNMENT:
               Alignment = node.GetValue<int>();
               break;

            default:
               return base.ReadExpressAttribute(node);
         }
         // True marks the node as consumed here. Unknown ids go to the base class and its result
         // is returned instead.
         return true;
      }
   }
}
