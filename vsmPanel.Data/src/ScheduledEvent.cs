/*
 * Models one schedulable event: its repeat rules (occurrences), exclusions, actions, channel ids,
 * per-instance edits and annotations. The next and previous concrete instance times are computed
 * by stepping each non-deleted occurrence's interval from its Begin, keeping the earliest (or
 * latest) candidate, and then looking up an edit keyed by that unedited begin. Loading clears the
 * collections, lets the base reader run, and then moves occurrence and exclusion times inward by
 * preroll and postroll. Locally created events get a random CreationId registered in
 * Schedule.NewEvents. Node wraps one computed instance for display and sorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Base;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
  /// <summary>
  /// Holds the event's scalar settings alongside lists that the calculation methods share.
  /// Occurrences define the repeating grid, and _modifiedNodes overlays per-instance edits onto
  /// that grid.
  /// </summary>
  public class ScheduledEvent : DataObject, ICloneable
  {
    /// <summary>
    /// Loaded prerolls longer than this are replaced by zero in ReadExpressAttribute rather than
    /// clamped to twelve hours.
    /// </summary>
    private readonly static TimeSpan MaximumPreroll = new TimeSpan(12, 0, 0);

    /// <summary>
    /// Occurrences removed through RemoveOccurrence stay in this list with IsMarkedForDeletion set.
    /// The calculation methods skip them, but First, Duration and FindNode still see them.
    /// </summary>
    private List<ScheduledOccurrence> _occurrences = new List<ScheduledOccurrence>();
    private List<ScheduledOccurrence> _exclusions = new List<ScheduledOccurrence>();
    private List<ScheduledAction> _actions = new List<ScheduledAction>();
    private List<ulong> _channels = new List<ulong>();
    /// <summary>
    /// Keys are the unedited, computed begin of an instance, not its edited begin. SortedList keeps
    /// them in ascending order, which GetModifiedNodes relies on.
    /// </summary>
    private SortedList<DateTime, ScheduledModifiedNode> _modifiedNodes = new SortedList<DateTime, ScheduledModifiedNode>();
    /// <summary>
    /// Keyed by the Index of each annotation child read in ReadAnnotations.
    /// </summary>
    private Dictionary<int, string> _annotations = new Dictionary<int, string>();

    /// <summary>
    /// Priority casts AutomationPriority straight to this enum, so an unset priority of 0 reads as
    /// Normal, and integers outside 0 to 6 become unnamed values.
    /// </summary>
    public enum EventPriority
    {
      OnAir = 1,
      Preparation = 2,
      LiveOnTape = 3,
      Rehearsal = 4,
      CopProgram = 5,
      DblCopProgram = 6,
      Normal = 0
    }
    /// <summary>
    /// CurrentChannel starts at -1. The remaining defaults hold until ReadExpressAttribute or a
    /// caller overwrites them.
    /// </summary>
    public ScheduledEvent(Schedule schedule)
    {
      Schedule = schedule;
      CurrentChannel = -1;
      EndAction = EndAction.LeaveUnchanged;
      ReleaseAction = EndAction.LeaveUnchanged;
      ConflictAction = ConflictAction.Wait;
      BeginAction = BeginAction.Normal;
    }
    /// <summary>
    /// Builds a single occurrence from begin to begin + duration with a one-hour interval. It then
    /// calls CreateLocal, which needs Schedule to be set already by the chained constructor.
    /// </summary>
    public ScheduledEvent(Schedule schedule, DateTime begin, TimeSpan duration) : this(schedule)
    {
      var current = new ScheduledOccurrence(this, OccurrenceType.Occurrence);
      current.Begin = begin;
      current.End = begin + duration;
      current.Interval = new TimeSpan(1, 0, 0);
      _occurrences.Add(current);

      CreateLocal();
    }
    public int CurrentChannel { get; set; }
    internal Schedule Schedule { get; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public EditAction EditAction { get; set; }
    public string Comment { get; set; }
    public string Location { get; set; }
    public ConflictAction ConflictAction { get; set; }
    public EndAction EndAction { get; set; }
    public EndAction ReleaseAction { get; set; }
    public BeginAction BeginAction { get; set; }
    public TimeSpan PreviousHoldoff { get; set; }
    public TimeSpan NextHoldoff { get; set; }
    public CreationDisposition CreationDisposition { get; set; }
    public TimeSpan Preroll { get; set; }
    public TimeSpan Postroll { get; set; }
    public bool ShowCollisions { get; set; }
    public uint ActiveTools { get; set; }
    public ulong CreationId { get; private set; }
    public string SystemNick { get; private set; }
    public ulong Trigger { get; private set; }
    public string AutomationIdentifier { get; set; }
    public bool IsAutomationAcknowledged { get; set; }
    public int AutomationPriority { get; set; }
    public string SeriesIdentifier { get; set; }
    public bool IsLocked { get; set; }
    /// <summary>
    /// Reads AutomationPriority on every access, so it follows changes made through
    /// AutomationPriority.
    /// </summary>
    public EventPriority Priority
    {
      get
      {
        return (EventPriority)AutomationPriority;
      }
    }
    public IEnumerable<ScheduledOccurrence> Occurrences
    {
      get
      {
        return _occurrences;
      }
    }
    /// <summary>
    /// Enumerable.First throws InvalidOperationException when there are no occurrences. The first
    /// list entry is returned even if it is marked for deletion.
    /// </summary>
    public ScheduledOccurrence First
    {
      get
      {
        return Occurrences.First();
      }
    }
    public IEnumerable<ScheduledOccurrence> Exclusions
    {
      get
      {
        return _exclusions;
      }
    }
    public IEnumerable<ScheduledAction> Actions
    {
      get
      {
        return _actions;
      }
    }
    public IEnumerable<ulong> ChannelRsns
    {
      get
      {
        return _channels;
      }
    }
    public IEnumerable<SchedulingChannel> Channels
    {
      get
      {
        // The projection is lazy. Each enumeration looks every id up in Schedule.Channels again.
        return _channels.Select(channel => Schedule.Channels[channel]);
      }
    }
    public bool IsSchedulingNode
    {
      get
      {
        // True when no channel is of type Reporting, which includes the case of an empty channel
        // list.
        return !Channels.Any(channel => channel.ChannelType == ChannelType.Reporting);
      }
    }
    public SchedulingChannel PrimaryChannel
    {
      get
      {
        // With no channels, FirstOrDefault yields 0, and that is the key used for the lookup.
        return Schedule.Channels[_channels.FirstOrDefault()];
      }
    }
    public bool HasModifiedNodes
    {
      get
      {
        return _modifiedNodes.Any();
      }
    }
    public bool HasError
    {
      get
      {
        // Bit 31 of ActiveTools; Blink below tests bit 30.
        return (ActiveTools & 0x80000000u) != 0;
      }
    }
    public bool Blink
    {
      get
      {
        return (ActiveTools & 0x40000000u) != 0;
      }
    }
    public TimeSpan Duration
    {
      get
      {
        // Relies on AddOccurrence having copied the first occurrence's Duration onto every later
        // occurrence, so the first one speaks for all.
        return Occurrences.First().Duration;
      }
    }
    public IDictionary<int, string> Annotations
    {
      get
      {
        return _annotations;
      }
    }
    public bool IsWeekly
    {
      get
      {
        var scheduledOccurrence = Occurrences.FirstOrDefault();
        // An event with no occurrences reports false here and in IsInfinite instead of throwing.
        return scheduledOccurrence != null ? scheduledOccurrence.RepeatMode == RepeatMode.Weekly : false;
      }
    }
    public bool IsInfinite
    {
      get
      {
        var scheduledOccurrence = Occurrences.FirstOrDefault();
        return scheduledOccurrence != null ? scheduledOccurrence.IsInfinite : false;
      }
    }
    public bool IsAutomationEvent
    {
      get
      {
        return AutomationIdentifier.IsVisible();
      }
    }
    public ScheduledSeries FindOrCreateSeries()
    {
      return Schedule.FindOrCreateSeries(SeriesIdentifier);
    }
    public void AddChannel(ulong channelRsn)
    {
      _channels.Add(channelRsn);
    }
    /// <summary>
    /// Refuses only when the sole remaining channel is the one asked for, so an event never loses
    /// its last channel this way. If the id is absent, List.Remove does nothing and true is still
    /// returned. For example, with channels [5], removing 5 gives false, while removing 7 gives
    /// true and leaves [5].
    /// </summary>
    public bool RemoveChannel(ulong channelRsn)
    {
      if (_channels.Count == 1 && _channels[0] == channelRsn)
      {
        return false;
      }
      _channels.Remove(channelRsn);
      var channel = Schedule.Channels[channelRsn];
      // The null-conditional covers a lookup that yields null.
      channel?.RemoveLocalEvent(Rsn);
      return true;
    }
    public void SetChannels(IEnumerable<ulong> channelRsns)
    {
      // The check runs before Clear, so an empty argument throws and leaves the current channels
      // intact.
      if (!channelRsns.Any())
      {
        throw new ArgumentException("channelRsns must not be empty");
      }
      _channels.Clear();
      _channels.AddRange(channelRsns);
      // Notifies PrimaryChannel because the first id may have changed.
      OnPropertyChanged(nameof(PrimaryChannel));
    }
    public void AddOccurrence(ScheduledOccurrence occurrence)
    {
      // Every occurrence after the first takes the first occurrence's Duration, whatever its own
      // was. The first occurrence added keeps its own Duration.
      if (Occurrences.Any())
      {
        occurrence.Duration = Occurrences.First().Duration;
      }
      _occurrences.Add(occurrence);
    }
    public void RemoveOccurrence(ScheduledOccurrence occurrence)
    {
      // Only marks the occurrence. Removing it from the list is left to whatever acts on
      // IsMarkedForDeletion, and until then the calculation methods skip it.
      occurrence.IsMarkedForDeletion = true;
    }
    public void AddExclusion(ScheduledOccurrence exclusion)
    {
      _exclusions.Add(exclusion);
    }
    public void RemoveExclusion(ScheduledOccurrence exclusion)
    {
      exclusion.IsMarkedForDeletion = true;
    }
    public void SetActions(IEnumerable<ScheduledAction> actions)
    {
      _actions.Clear();
      _actions.AddRange(actions);
    }
    public void SetModifiedNode(DateTime originalBegin, ScheduledModifiedNode node)
    {
      // The indexer overwrites an edit already stored for the same original begin instead of
      // throwing.
      _modifiedNodes[originalBegin] = node;
    }
    public void RemoveModifiedNode(DateTime originalBegin)
    {
      _modifiedNodes.Remove(originalBegin);
    }
    public void ClearModifiedNodes()
    {
      _modifiedNodes.Clear();
    }
    /// <summary>
    /// begin and end are reused as out targets, so the Node holds the computed times, and the
    /// incoming end value is never read.
    /// </summary>
    public Node GetNextOccurrence(DateTime begin, DateTime end)
    {
      ScheduledModifiedNode? modified;
      bool hasConflict;
      ScheduledOccurrence scheduledOccurrence;
      if (CalculateNextOccurrence(begin, out begin, out end, out modified, out hasConflict, out scheduledOccurrence))
      {
        return new Node(this, begin, end, modified, hasConflict, scheduledOccurrence);
      }
      return null;
    }
    public Node GetPreviousOccurrence(DateTime begin)
    {
      DateTime end;
      ScheduledModifiedNode? modified;
      ScheduledOccurrence scheduledOccurrence;
      if (CalculatePreviousOccurrence(begin, out begin, out end, out modified, out scheduledOccurrence))
      {
        return new Node(this, begin, end, modified, false, scheduledOccurrence);
      }
      return null;
    }
    /// <summary>
    /// A lazy sequence. Each step searches again from one tick after the previous begin, so an
    /// instance is not yielded twice. With no repeat limit or final time the sequence may not end,
    /// so callers should bound it.
    /// </summary>
    public IEnumerable<Node> OccurrencesAfter(DateTime time)
    {
      var startTime = time;
      DateTime begin, end;
      ScheduledModifiedNode? modified;
      bool hasConflict;
      ScheduledOccurrence scheduledOccurrence;
      while (CalculateNextOccurrence(startTime, out begin, out end, out modified, out hasConflict, out scheduledOccurrence))
      {
        yield return new Node(this, begin, end, modified, hasConflict, scheduledOccurrence);
        startTime = begin.AddTicks(1);
      }
    }
    /// <summary>
    /// Steps back one tick before each previous begin. The sequence ends when nothing lies at or
    /// before the search time.
    /// </summary>
    public IEnumerable<Node> OccurrencesBefore(DateTime time)
    {
      var startTime = time;
      DateTime begin, end;
      ScheduledModifiedNode? modified;
      ScheduledOccurrence scheduledOccurrence;
      while (CalculatePreviousOccurrence(startTime, out begin, out end, out modified, out scheduledOccurrence))
      {
        yield return new Node(this, begin, end, modified, false, scheduledOccurrence);
        startTime = begin.AddTicks(-1);
      }
    }
    public bool CalculateNextOccurrence(DateTime time, out DateTime occurrenceBegin, out DateTime occurrenceEnd, out ScheduledModifiedNode? modified)
    {
      var hasConflict = false;
      var scheduledOccurrence = (ScheduledOccurrence)null;
      return CalculateNextOccurrence(time, out occurrenceBegin, out occurrenceEnd, out modified, out hasConflict, out scheduledOccurrence);
    }
    /// <summary>
    /// Each occurrence yields one candidate at or after time. The earliest candidate wins, and
    /// hasConflict reports that a second occurrence produced the same earliest tick. Returned begin
    /// and end are the unedited grid times; any edit comes back separately in modified.
    /// </summary>
    public bool CalculateNextOccurrence(DateTime time, out DateTime occurrenceBegin, out DateTime occurrenceEnd, out ScheduledModifiedNode? modified, out bool hasConflict, out ScheduledOccurrence scheduledOccurrence)
    {
      var now = time.Ticks;
      var end = 0L;
      long occurrenceStart = 0;
      modified = null;
      hasConflict = false;
      scheduledOccurrence = null;
      foreach (var current in _occurrences)
      {
         if (current.IsMarkedForDeletion)
          continue;
         // An interval of zero means the loop below is skipped, so a non-repeating occurrence
         // offers its Begin alone.
         var intervalTicks = current.GetIntervalTicks();
         var candidate = current.Begin.Ticks;
         // When Begin is already at or after now, Begin itself is the candidate and no stepping
         // happens. For example, Begin 15:00 with now 12:00 gives 15:00 even for a repeating
         // occurrence.
         if (candidate < now && intervalTicks != 0)
         {
            var passesLeft = 365;
            var searchFrom = now;
            // The retry is capped at 364 passes. If every pass is masked, the last computed candidate
            // is used as it stands.
            while (--passesLeft != 0)
            {
               candidate = current.Begin.Ticks;
               // This rounds down to the last repetition at or before searchFrom and then steps one
               // further. With Begin 10:00, an hourly interval and searchFrom at 12:30, repeats = 2 + 1 =
               // 3, giving 13:00. When searchFrom lands exactly on a node (12:00), the result is still
               // 13:00.
               var repeats = (searchFrom - candidate) / intervalTicks + 1;
               candidate += repeats * intervalTicks;
               // Once the repeat count or the final time is exceeded, candidate becomes 0. It then
               // fails the candidate >= now test and this occurrence contributes nothing.
               if (current.MaxRepeats > 0 && repeats >= current.MaxRepeats)
               {
                  candidate = 0;
               }
               if (current.FinalTime != DateTime.MinValue && current.FinalTime.Ticks < candidate)
               {
                  candidate = 0;
               }
               // IsMasked may move searchFrom through the ref. When it reports the candidate as masked,
               // searchFrom is moved back one second (10,000,000 ticks) and the candidate is recomputed.
               if (!current.IsMasked(candidate, ref searchFrom, true))
               {
                  break;
               }
               searchFrom -= TimeSpan.TicksPerSecond;
            }
         }
         // A later occurrence that yields an earlier candidate replaces the current best and
         // clears hasConflict. For example, candidates 15:00, 13:00 and 13:00 end at 13:00 with
         // hasConflict true, while 13:00, 13:00 and 12:45 end at 12:45 with it false.
         if (occurrenceStart == 0 || occurrenceStart > candidate)
         {
            if (candidate >= now)
            {
               occurrenceStart = candidate;
               hasConflict = false;
               scheduledOccurrence = current;
               // The length is taken from the occurrence's Begin and End. Begin 10:00 and End
               // 10:30 with a start of 13:00 give an end of 13:30. An End that is not after Begin
               // gives a zero-length instance.
               end = current.End > current.Begin ? (occurrenceStart + current.End.Ticks - current.Begin.Ticks) : occurrenceStart;
            }
         }
         else if (occurrenceStart == candidate)
         {
            hasConflict = true;
         }
      }
      // Tick 0 doubles as the marker for "nothing found", so both outs come back as MinValue.
      if (occurrenceStart == 0)
      {
        occurrenceBegin = DateTime.MinValue;
        occurrenceEnd = DateTime.MinValue;
        return false;
      }
      occurrenceBegin = new DateTime(occurrenceStart);
      occurrenceEnd = new DateTime(end);
      // The edit is looked up by the unedited begin. Times moved by an edit do not change which
      // instance this search finds.
      if (_modifiedNodes.ContainsKey(occurrenceBegin))
      {
        modified = _modifiedNodes[occurrenceBegin];
      }
      return true;
    }
    public bool CalculatePreviousOccurrence(DateTime time, out DateTime occurrenceBegin, out DateTime occurrenceEnd, out ScheduledModifiedNode? modified)
    {
      var scheduledOccurrence = (ScheduledOccurrence)null;
      return CalculatePreviousOccurrence(time, out occurrenceBegin, out occurrenceEnd, out modified, out scheduledOccurrence);
    }
    /// <summary>
    /// Mirrors CalculateNextOccurrence but keeps the latest candidate at or before time. It reports
    /// no conflict.
    /// </summary>
    public bool CalculatePreviousOccurrence(DateTime time, out DateTime occurrenceBegin, out DateTime occurrenceEnd, out ScheduledModifiedNode? modified, out ScheduledOccurrence scheduledOccurrence)
    {
      var now = time.Ticks;
      var end = 0L;
      long occurrenceStart = 0;
      modified = null;
      scheduledOccurrence = null;
      foreach (var current in _occurrences)
      {
         if (current.IsMarkedForDeletion)
            continue;
         var intervalTicks = current.GetIntervalTicks();
         var candidate = current.Begin.Ticks;
         // A Begin after now skips the stepping and is later rejected by the candidate <= now
         // test, so that occurrence contributes nothing.
         if (candidate < now && intervalTicks != 0)
         {
            var passesLeft = 365;
            var searchFrom = now;
            while (--passesLeft != 0)
            {
               candidate = current.Begin.Ticks;
               // No +1 is added, so this gives the repetition at or before searchFrom. With Begin 10:00,
               // an hourly interval and searchFrom at 12:30, repeats = 2, giving 12:00.
               var repeats = (searchFrom - candidate) / intervalTicks;
               candidate += repeats * intervalTicks;
               if (current.MaxRepeats > 0 && repeats >= current.MaxRepeats)
               {
                  candidate = 0;
               }
               if (current.FinalTime != DateTime.MinValue && current.FinalTime.Ticks < candidate)
               {
                  candidate = 0;
               }
               // Passes false where the forward search passes true. The same one-second step-back
               // is applied when the candidate is masked.
               if (!current.IsMasked(candidate, ref searchFrom, false))
               {
                  break;
               }
               searchFrom -= TimeSpan.TicksPerSecond;
            }
         }
         // This keeps the latest candidate. A candidate of 0, meaning exhausted, can never win once a
         // start has been found.
         if (occurrenceStart == 0 || occurrenceStart < candidate)
         {
            if (candidate <= now)
            {
               occurrenceStart = candidate;
               scheduledOccurrence = current;
               end = current.End > current.Begin ? (occurrenceStart + current.End.Ticks - current.Begin.Ticks) : occurrenceStart;
            }
         }
      }
      if (occurrenceStart == 0)
      {
        occurrenceBegin = DateTime.MinValue;
        occurrenceEnd = DateTime.MinValue;
        return false;
      }
      occurrenceBegin = new DateTime(occurrenceStart);
      occurrenceEnd = new DateTime(end);
      if (_modifiedNodes.ContainsKey(occurrenceBegin))
      {
        modified = _modifiedNodes[occurrenceBegin];
      }
      return true;
    }
    /// <summary>
    /// Replaces the computed times with the edited ones when an edit exists and reports that edit's
    /// disabled flag. Without an edit, isDisabled stays false.
    /// </summary>
    public bool GetNextOccurrence(DateTime time, out DateTime begin, out DateTime end, out bool isDisabled)
    {
      isDisabled = false;
      ScheduledModifiedNode? scheduledModifiedNode;
      if (CalculateNextOccurrence(time, out begin, out end, out scheduledModifiedNode))
      {
        if (scheduledModifiedNode.HasValue)
        {
          begin = scheduledModifiedNode.Value.Begin;
          end = scheduledModifiedNode.Value.End;
          isDisabled = scheduledModifiedNode.Value.IsDisabled;
        }
        return true;
      }
      return false;
    }
    public bool GetNextOccurrence(DateTime time, out DateTime begin, out DateTime end)
    {
      bool isDisabled;
      return GetNextOccurrence(time, out begin, out end, out isDisabled);
    }
    public bool GetPreviousOccurrence(DateTime time, out DateTime begin, out DateTime end, out bool isDisabled)
    {
      isDisabled = false;
      ScheduledModifiedNode? scheduledModifiedNode;
      if (CalculatePreviousOccurrence(time, out begin, out end, out scheduledModifiedNode))
      {
        if (scheduledModifiedNode.HasValue)
        {
          begin = scheduledModifiedNode.Value.Begin;
          end = scheduledModifiedNode.Value.End;
          isDisabled = scheduledModifiedNode.Value.IsDisabled;
        }
        return true;
      }
      return false;
    }
    public bool GetPreviousOccurrence(DateTime time, out DateTime begin, out DateTime end)
    {
      bool isDisabled;
      return GetPreviousOccurrence(time, out begin, out end, out isDisabled);
    }
    /// <summary>
    /// Prefers the edited begin when the found instance has one, and otherwise returns the grid
    /// begin or null.
    /// </summary>
    public DateTime? GetNextOccurrenceBegin(DateTime time)
    {
      ScheduledModifiedNode? scheduledModifiedNode;
      DateTime? nextOccurrenceBegin = GetNextOccurrenceBegin(time, out scheduledModifiedNode);
      if (!scheduledModifiedNode.HasValue)
      {
        return nextOccurrenceBegin;
      }
      return new DateTime?(scheduledModifiedNode.Value.Begin);
    }
    public DateTime? GetPreviousOccurrenceBegin(DateTime time)
    {
      ScheduledModifiedNode? scheduledModifiedNode;
      DateTime? previousOccurrenceBegin = GetPreviousOccurrenceBegin(time, out scheduledModifiedNode);
      if (!scheduledModifiedNode.HasValue)
      {
        return previousOccurrenceBegin;
      }
      return new DateTime?(scheduledModifiedNode.Value.Begin);
    }
    /// <summary>
    /// Returns the unedited begin and hands any edit back to the caller.
    /// </summary>
    public DateTime? GetNextOccurrenceBegin(DateTime time, out ScheduledModifiedNode? modified)
    {
      DateTime begin;
      DateTime end;
      if (CalculateNextOccurrence(time, out begin, out end, out modified))
      {
        return new DateTime?(begin);
      }
      return null;
    }
    public DateTime? GetPreviousOccurrenceBegin(DateTime time, out ScheduledModifiedNode? modified)
    {
      DateTime begin;
      DateTime end;
      if (CalculatePreviousOccurrence(time, out begin, out end, out modified))
      {
        return new DateTime?(begin);
      }
      return null;
    }
    /// <summary>
    /// Walks at most maxNodes instances forward from start. It reports a collision when two
    /// occurrences begin on the same tick, or when an instance begins before the previous one ends.
    /// For example, 10:00–11:30 followed by 11:00 gives a previousEnd of 11:30, which is later than
    /// 11:00, so collisionTime becomes 11:00. The times used are unedited and exclude preroll and
    /// postroll. When false is returned, collisionTime is left untouched.
    /// </summary>
    public bool CheckForOccurrenceCollisions(DateTime start, int maxNodes, ref DateTime collisionTime)
    {
      // Starting one tick early lets the first search, at time + 1 tick, include an instance that
      // begins exactly at start.
      var time = start.AddTicks(-1L);
      var previousEnd = DateTime.MinValue;
      ScheduledModifiedNode? modified;
      bool hasConflict;
      ScheduledOccurrence scheduledOccurrence;
      // time is also the out target, so each pass resumes one tick after the instance just found.
      for (var index = 0; index < maxNodes && CalculateNextOccurrence(time.AddTicks(1L), out time, out var end, out modified, out hasConflict, out scheduledOccurrence); ++index)
      {
        if (hasConflict || previousEnd > time)
        {
          collisionTime = time;
          return true;
        }
        previousEnd = end;
      }
      return false;
    }
    /// <summary>
    /// Finds the first occurrence whose grid contains begin and returns the instance index, or -1
    /// when none matches. For example, Begin 10:00 with an hourly interval and a begin of 13:00
    /// gives 3. A non-repeating occurrence matches only its exact Begin, at index 0. Occurrences
    /// marked for deletion are not skipped here.
    /// </summary>
    public int FindNode(DateTime begin, out ScheduledOccurrence occurrence)
    {
      var beginTicks = begin.Ticks;
      occurrence = null;
      foreach (var current in _occurrences)
      {
        var occurrenceTicks = current.Begin.Ticks;
        var intervalTicks = current.GetIntervalTicks();
        if (intervalTicks == 0L && beginTicks == occurrenceTicks)
        {
          occurrence = current;
          return 0;
        }
        if (intervalTicks != 0L && (beginTicks - occurrenceTicks) % intervalTicks == 0L)
        {
          occurrence = current;
          return (int)((beginTicks - occurrenceTicks) / intervalTicks);
        }
      }
      return -1;
    }
    /// <summary>
    /// Turns each stored edit into an index-based descriptor in ascending original-begin order. If
    /// no grid matches an edit, its descriptor carries index -1 and a null occurrence.
    /// </summary>
    public ScheduledNodeDescriptor[] GetModifiedNodes()
    {
      var descriptors = new ScheduledNodeDescriptor[_modifiedNodes.Count];
      var position = 0;
      foreach (var modifiedNode in _modifiedNodes)
      {
        ScheduledOccurrence occurrence;
        var nodeIndex = FindNode(modifiedNode.Key, out occurrence);
        descriptors[position] = new ScheduledNodeDescriptor(nodeIndex, occurrence, modifiedNode.Value, modifiedNode.Key);
        ++position;
      }
      return descriptors;
    }
    /// <summary>
    /// Rebuilds the edit keys from the descriptors as Occurrence.Begin + Index × interval. For
    /// example, Begin 10:00, an hourly interval and index 3 give 13:00, which round-trips with
    /// GetModifiedNodes. Empty descriptors are skipped. SortedList.Add throws on a repeated key
    /// after the list has already been cleared and partly refilled.
    /// </summary>
    public void SetModifiedNodes(ScheduledNodeDescriptor[] descriptors)
    {
      _modifiedNodes.Clear();
      foreach (var descriptor in descriptors)
      {
        if (!descriptor.IsEmpty)
        {
          var intervalTicks = descriptor.Occurrence.GetIntervalTicks();
          var ticks = descriptor.Occurrence.Begin.Ticks + descriptor.Index * intervalTicks;
          var key = new DateTime(ticks);
          var modifiedNode = descriptor.ModifiedNode;
          _modifiedNodes.Add(key, modifiedNode);
        }
      }
    }
    /// <summary>
    /// The edited span may not exceed the interval; for example, 90 minutes on an hourly occurrence
    /// is refused. After that, the edited begin must lie in the half-open begin window and the
    /// edited end in the closed end window, both taken from GetNodeModificationTimeFrame.
    /// </summary>
    public bool CanModifyNode(ScheduledOccurrence occurrence, DateTime originalBegin, DateTime modifiedBegin, DateTime modifiedEnd)
    {
      var beginMinimum = new DateTime();
      var beginMaximum = new DateTime();
      var endMinimum = new DateTime();
      var endMaximum = new DateTime();
      var intervalTicks = occurrence.GetIntervalTicks();
      var ticks = (modifiedEnd - modifiedBegin).Ticks;
      if (ticks > intervalTicks)
      {
        return false;
      }
      GetNodeModificationTimeFrame(occurrence, originalBegin, true, out beginMinimum, out beginMaximum);
      GetNodeModificationTimeFrame(occurrence, originalBegin, false, out endMinimum, out endMaximum);
      return modifiedBegin >= beginMinimum && modifiedBegin < beginMaximum && (modifiedEnd >= endMinimum && modifiedEnd <= endMaximum);
    }
    /// <summary>
    /// For a daily occurrence's begin, the window is the calendar day of originalBegin, up to one
    /// second before midnight. Otherwise, a repeating occurrence allows from originalBegin −
    /// interval + Duration up to originalBegin + interval; hourly with 30 minutes at 13:00 gives
    /// 12:30 to 14:00. A non-repeating occurrence allows originalBegin through originalBegin +
    /// Duration.
    /// </summary>
    public void GetNodeModificationTimeFrame(ScheduledOccurrence occurrence, DateTime originalBegin, bool isBegin, out DateTime minimum, out DateTime maximum)
    {
      minimum = DateTime.MinValue;
      maximum = DateTime.MaxValue;
      if (occurrence.RepeatMode == RepeatMode.Daily & isBegin)
      {
        minimum = originalBegin.Date;
        maximum = minimum.AddDays(1.0).AddSeconds(-1.0);
      }
      else
      {
        var ticks = occurrence.GetIntervalTicks();
        var timespan = new TimeSpan(ticks);
        if (ticks != 0L)
        {
          minimum = originalBegin - timespan + occurrence.Duration;
          maximum = originalBegin + timespan;
        }
        else
        {
          minimum = originalBegin;
          maximum = originalBegin + occurrence.Duration;
        }
      }
    }
    /// <summary>
    /// Compares only each event's first occurrence, widened by its preroll and postroll, against
    /// every other event in schedule.Events. It returns on the first event that shares a channel.
    /// The outs are meaningful only when true is returned, because otherwise they hold whatever the
    /// last compared event produced.
    /// </summary>
    public bool HasResourceCalendarCollision(Schedule schedule, out ScheduledEvent collidedEvent, out HashSet<ulong> collidedChannels, out DateTime collisionStart, out DateTime collisionEnd)
    {
      collidedEvent = null;
      collidedChannels = null;
      collisionStart = DateTime.Now;
      collisionEnd = DateTime.Now;
      foreach (var scheduledEvent in schedule.Events.Values)
      {
        collidedEvent = scheduledEvent;
        if (collidedEvent.Rsn != Rsn)
        {
          // First throws if either event has no occurrences.
          var otherBegin = collidedEvent.First.Begin - collidedEvent.Preroll;
          var otherEnd = collidedEvent.First.End + collidedEvent.Postroll;
          collidedChannels = new HashSet<ulong>(collidedEvent.ChannelRsns);
          var ownBegin = First.Begin - Preroll;
          var ownEnd = First.End + Postroll;
          var ownChannels = new HashSet<ulong>(ChannelRsns);
          // The overlap runs from the later begin to the earlier end. Own 09:55–11:00 and other
          // 10:30–12:00 overlap from 10:30 to 11:00.
          collisionStart = otherBegin > ownBegin ? otherBegin : ownBegin;
          collisionEnd = otherEnd < ownEnd ? otherEnd : ownEnd;
          // The overlap must last at least one second, and the other event must not have ended
          // before DateTime.Now. Events sharing the same non-empty SeriesIdentifier are never
          // counted as colliding.
          if (!(collisionEnd - collisionStart < new TimeSpan(0, 0, 1)) && !(otherEnd < DateTime.Now) && (!(otherEnd < collisionStart) && !(otherBegin > collisionEnd)) && (string.IsNullOrEmpty(SeriesIdentifier) || !(collidedEvent.SeriesIdentifier == SeriesIdentifier)))
          {
            // The intersection is done in place, so collidedChannels ends up holding only the
            // shared channel ids.
            collidedChannels.IntersectWith(ownChannels);
            if (collidedChannels.Count != 0)
            {
              return true;
            }
          }
        }
      }
      return false;
    }
    public override string ToString()
    {
      return Name + " (" + SystemNick + ")";
    }
    public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }
    /// <summary>
    /// The collections are cleared before the base read so a re-read starts from empty. Channels
    /// are handled by their own readers, and annotations are not cleared here. The shift afterwards
    /// needs Preroll and Postroll to have been read already. It stores occurrence times without
    /// those margins; for example, 09:55–11:05 with five-minute rolls becomes 10:00–11:00. Node and
    /// HasResourceCalendarCollision add the margins back.
    /// </summary>
    protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
    {
      _occurrences.Clear();
      _exclusions.Clear();
      _actions.Clear();
      _modifiedNodes.Clear();
      base.ReadExpressOverride(node, collector);
      foreach (var occurrence in _occurrences)
      {
        occurrence.Begin = occurrence.Begin + Preroll;
        occurrence.End = occurrence.End - Postroll;
      }
      foreach (var exclusion in _exclusions)
      {
        exclusion.Begin = exclusion.Begin + Preroll;
        exclusion.End = exclusion.End - Postroll;
      }
      CreationDisposition = CreationDisposition.Existing;
    }
    /// <summary>
    /// Returns true for every id handled here. Other ids go to the base class, whose result is
    /// passed through.
    /// </summary>
    protected override bool ReadExpressAttribute(ExpressNode node)
    {
      switch (node.Id)
      {
        case EExpress.evt_name:
          Name = node.GetValue<string>();
          break;
        case EExpress.evt_short_name:
          ShortName = node.GetValue<string>();
          break;
        case EExpress.evt_comment:
          Comment = node.GetValue<string>();
          break;
        // A channel given as a single attribute is added only if it is not already present, unlike
        // ReadChannels, which replaces the list and keeps duplicates.
        case EExpress.evt_channel:
          // A channel given as a single attribute is appended unless already present, so it adds
          // to any channels already present.
          var channelRsn = node.GetValue<ulong>();
          if (!_channels.Contains(channelRsn))
          {
            _channels.Add(channelRsn);
          }
          break;
        case EExpress.evt_postroll:
          // The value is read as a tick count.
          Postroll = new TimeSpan(node.GetValue<long>());
          break;
        case EExpress.evt_preroll:
          Preroll = new TimeSpan(node.GetValue<long>());
          if (Preroll > MaximumPreroll)
          {
            Preroll = TimeSpan.Zero;
          }
          break;
        case EExpress.evt_end_action:
          // The integer casts do not check that the value is a defined member of the enum.
          EndAction = (EndAction)node.GetValue<int>();
          break;
        case EExpress.evt_begin_action:
          BeginAction = (BeginAction)node.GetValue<int>();
          break;
        case EExpress.evt_release_action:
          ReleaseAction = (EndAction)node.GetValue<int>();
          break;
        case EExpress.evt_conflict_action:
          ConflictAction = (ConflictAction)node.GetValue<int>();
          break;
        case EExpress.evt_tools_active:
          ActiveTools = node.GetValue<uint>();
          break;
        case EExpress.evt_creation_id:
          CreationId = node.GetValue<ulong>();
          break;
        case EExpress.evt_system_nick:
          SystemNick = node.GetValue<string>();
          break;
        case EExpress.evt_trigger_set:
          Trigger = node.GetValue<ulong>();
          break;
        case EExpress.automation_identifier:
          AutomationIdentifier = node.GetValue<string>();
          break;
        case EExpress.is_automation_acknowledged:
          IsAutomationAcknowledged = node.GetValue<bool>();
          break;
        case EExpress.automation_priority:
          AutomationPriority = node.GetValue<int>();
          break;
        case EExpress.shared_series_identifier:
          SeriesIdentifier = node.GetValue<string>();
          break;
        case EExpress.is_locked:
          IsLocked = node.GetValue<bool>();
          break;
        default:
          return base.ReadExpressAttribute(node);
      }
      return true;
    }
    /// <summary>
    /// Each container is routed to its reader. Unknown ids fall through to the base, as in
    /// ReadExpressAttribute.
    /// </summary>
    protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
    {
      switch (node.Id)
      {
        case EExpress.evt_channels:
          ReadChannels(node, collector);
          break;
        case EExpress.evt_occurrences:
          ReadOccurrences(node, collector);
          break;
        case EExpress.evt_exclusions:
          ReadExclusions(node, collector);
          break;
        case EExpress.evt_actions:
          ReadActions(node, collector);
          break;
        case EExpress.evt_modified_nodes:
          ReadModifiedNodes(node);
          break;
        case EExpress.Annotations:
          ReadAnnotations(node, collector);
          break;
        default:
          return base.ReadExpressContainer(node, collector);
      }
      return true;
    }
    /// <summary>
    /// Marks the event as new with Rsn 0 and registers it in Schedule.NewEvents under a fresh
    /// 64-bit CreationId. The id is built from two random 32-bit draws and redrawn while it already
    /// exists in the dictionary. After 101 draws that all collide, an exception is thrown.
    /// </summary>
    private void CreateLocal()
    {
      var instance = vsmPanel.Base.Random.Instance;
      Rsn = 0;
      CreationDisposition = CreationDisposition.New;
      ulong creationId;
      var newEvents = Schedule.NewEvents;
      var attempts = 0;
      do
      {
        if (attempts > 100)
        {
          throw new Exception("Error inserting new event - dictionary full!");
        }
        // The first draw fills the upper 32 bits. The cast of the second draw to uint keeps it in
        // the lower 32 bits.
        creationId = (ulong)instance.Next() << 32 | (uint)instance.Next();
        ++attempts;
      }
      while (newEvents.ContainsKey(creationId));
      CreationId = creationId;
      Schedule.NewEvents.Add(creationId, this);
    }
    /// <summary>
    /// Edits are stored through SetModifiedNode, so a later child with the same original begin
    /// overwrites an earlier one.
    /// </summary>
    private void ReadModifiedNodes(ExpressNode node)
    {
      foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.evt_modified_node))
      {
        DateTime originalBegin;
        var modifiedNode = ReadModifiedNode(childNode, out originalBegin);
        SetModifiedNode(originalBegin, modifiedNode);
      }
    }
    /// <summary>
    /// Times arrive as file-time longs and DateTime.FromFileTime converts them to local time.
    /// Missing children leave MinValue, including the original-begin key, and unknown child ids are
    /// ignored.
    /// </summary>
    private ScheduledModifiedNode ReadModifiedNode(ExpressNode node, out DateTime originalBegin)
    {
      var begin = DateTime.MinValue;
      var end = DateTime.MinValue;
      var isDisabled = false;
      originalBegin = DateTime.MinValue;
      foreach (var childNode in node)
      {
        switch (childNode.Id)
        {
          case EExpress.evt_original_begin:
            originalBegin = DateTime.FromFileTime(childNode.GetValue<long>());
            break;
          case EExpress.evt_modified_begin:
            begin = DateTime.FromFileTime(childNode.GetValue<long>());
            break;
          case EExpress.evt_modified_end:
            end = DateTime.FromFileTime(childNode.GetValue<long>());
            break;
          case EExpress.evt_is_disabled:
            isDisabled = childNode.GetValue<bool>();
            break;
        }
      }
      return new ScheduledModifiedNode(begin, end) { IsDisabled = isDisabled };
    }
    private void ReadChannels(ExpressNode node, IRefreshableCollector collector)
    {
      _channels.Clear();
      foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.evt_channel))
      {
        _channels.Add(childNode.GetValue<ulong>());
      }
    }
    /// <summary>
    /// AddOccurrence copies the first occurrence's Duration onto each later one. Invalid
    /// occurrences are still added, so they count for First and Duration, but they are marked for
    /// deletion so the calculations skip them.
    /// </summary>
    private void ReadOccurrences(ExpressNode node, IRefreshableCollector collector)
    {
      foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.evt_occurrence))
      {
        var scheduledOccurrence = new ScheduledOccurrence(this, OccurrenceType.Occurrence);
        scheduledOccurrence.ReadExpress(childNode, collector);
        AddOccurrence(scheduledOccurrence);
        if (!scheduledOccurrence.IsValid)
        {
          scheduledOccurrence.IsMarkedForDeletion = true;
        }
      }
    }
    /// <summary>
    /// Exclusions are read from children with the occurrence id and created with type Exclusion.
    /// They are not passed through AddOccurrence, so their durations are left as read.
    /// </summary>
    private void ReadExclusions(ExpressNode node, IRefreshableCollector collector)
    {
      foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.evt_occurrence))
      {
        var scheduledOccurrence = new ScheduledOccurrence(this, OccurrenceType.Exclusion);
        scheduledOccurrence.ReadExpress(childNode, collector);
        AddExclusion(scheduledOccurrence);
        if (!scheduledOccurrence.IsValid)
        {
          scheduledOccurrence.IsMarkedForDeletion = true;
        }
      }
    }
    /// <summary>
    /// Actions are appended. ReadExpressOverride has already emptied the list before the base read.
    /// </summary>
    private void ReadActions(ExpressNode node, IRefreshableCollector collector)
    {
      foreach (var childNode in node.Where(childNode => childNode.Id == EExpress.evt_action))
      {
        var scheduledAction = new ScheduledAction();
        scheduledAction.ReadExpress(childNode, collector);
        _actions.Add(scheduledAction);
      }
    }
    /// <summary>
    /// Each child's Index is the key, and its first grandchild's string is the value, defaulting to
    /// empty. Children without a value node are skipped, and a repeated index overwrites the
    /// earlier text.
    /// </summary>
    private void ReadAnnotations(ExpressNode node, IRefreshableCollector collector)
    {
      foreach (var childNode in node)
      {
        var valueNode = childNode.FirstOrDefault();
        if (valueNode != null)
        {
          var index = childNode.Index;
          var text = valueNode.GetValue(string.Empty);
          if (_annotations.ContainsKey(index))
          {
            _annotations[index] = text;
          }
          else
          {
            _annotations.Add(index, text);
          }
        }
      }
    }

    /// <summary>
    /// MemberwiseClone copies the scalars, Schedule, Rsn and CreationId. The collections are
    /// rebuilt so edits to the clone do not touch the original's lists. Occurrences and exclusions
    /// are cloned and pointed at the new event. Actions are shared by reference. Edits and
    /// annotations are copied entry by entry. The clone is not added to NewEvents.
    /// </summary>
    public object Clone()
    {
      var scheduledEvent = (ScheduledEvent)MemberwiseClone();
      scheduledEvent._occurrences = new List<ScheduledOccurrence>(_occurrences.Count);
      scheduledEvent._exclusions = new List<ScheduledOccurrence>(_exclusions.Count);
      scheduledEvent._modifiedNodes = new SortedList<DateTime, ScheduledModifiedNode>(_modifiedNodes.Count);
      scheduledEvent._actions = new List<ScheduledAction>(_actions.Count);
      scheduledEvent._annotations = new Dictionary<int, string>(_annotations.Count);
      foreach (var occurrence in _occurrences)
      {
        var scheduledOccurrence = (ScheduledOccurrence)occurrence.Clone();
        scheduledOccurrence.Event = scheduledEvent;
        scheduledEvent._occurrences.Add(scheduledOccurrence);
      }
      foreach (var exclusion in _exclusions)
      {
        var scheduledOccurrence = (ScheduledOccurrence)exclusion.Clone();
        scheduledOccurrence.Event = scheduledEvent;
        scheduledEvent._exclusions.Add(scheduledOccurrence);
      }
      scheduledEvent._channels = new List<ulong>(_channels);
      foreach (var modifiedNode in _modifiedNodes)
      {
        scheduledEvent._modifiedNodes.Add(modifiedNode.Key, modifiedNode.Value);
      }
      scheduledEvent._actions.AddRange(_actions);
      foreach (var annotation in _annotations)
      {
        scheduledEvent._annotations.Add(annotation.Key, annotation.Value);
      }
      return scheduledEvent;
    }
    /// <summary>
    /// Gives the copy a new identity. CreateLocal sets Rsn 0, draws a new CreationId and registers
    /// the copy, and each occurrence's Rsn is reset.
    /// </summary>
    public ScheduledEvent CloneNew()
    {
      var scheduledEvent = (ScheduledEvent)Clone();
      scheduledEvent.CreateLocal();
      foreach (var occurrence in scheduledEvent.Occurrences)
      {
        occurrence.ResetRsn();
      }
      return scheduledEvent;
    }
    /// <summary>
    /// Produces a new local event with a single occurrence from begin to end, with no exclusions
    /// and no edits. Settings, channels and annotations are copied; actions are shared by
    /// reference. Any interval on the new occurrence is whatever ScheduledOccurrence sets by
    /// default.
    /// </summary>
    public ScheduledEvent CloneOccurrence(DateTime begin, DateTime end)
    {
      var scheduledEvent = (ScheduledEvent)MemberwiseClone();
      scheduledEvent._occurrences = new List<ScheduledOccurrence>(_occurrences.Count);
      scheduledEvent._exclusions = new List<ScheduledOccurrence>(_exclusions.Count);
      scheduledEvent._modifiedNodes = new SortedList<DateTime, ScheduledModifiedNode>(_modifiedNodes.Count);
      scheduledEvent._actions = new List<ScheduledAction>(_actions.Count);
      scheduledEvent._annotations = new Dictionary<int, string>(_annotations);
      scheduledEvent._channels = new List<ulong>(_channels);
      var scheduledOccurrence = new ScheduledOccurrence(scheduledEvent, OccurrenceType.Occurrence);
      scheduledOccurrence.Begin = begin;
      scheduledOccurrence.End = end;
      scheduledEvent._occurrences.Add(scheduledOccurrence);
      scheduledEvent._actions.AddRange(_actions);
      scheduledEvent.CreateLocal();
      return scheduledEvent;
    }
    /// <summary>
    /// One computed instance of an event. Begin and End are grid times without preroll or postroll,
    /// and Modified optionally overrides them. Properties that reach the event or occurrence check
    /// for null and fall back to the bare times.
    /// </summary>
    public class Node : IComparable<Node>, IComparable
    {
      private readonly Ref<ScheduledEvent> _scheduledEvent;
      private readonly Ref<ScheduledOccurrence> _occurrence;
      public Node(ScheduledEvent scheduledEvent, DateTime begin, DateTime end, ScheduledModifiedNode? modified, bool hasConflict, ScheduledOccurrence occurrence)
      {
        Begin = begin;
        End = end;
        Modified = modified;
        HasConflict = hasConflict;
        _scheduledEvent = new Ref<ScheduledEvent>(scheduledEvent);
        _occurrence = new Ref<ScheduledOccurrence>(occurrence);
      }
      public ScheduledModifiedNode? Modified { get; set; }
      public DateTime Begin { get; private set; }
      public DateTime End { get; private set; }
      public bool HasConflict { get; private set; }
      public EventPriority Priority
      {
        get
        {
          return (EventPriority)Event.AutomationPriority;
        }
      }
      public ScheduledEvent Event
      {
        get
        {
          return _scheduledEvent.Target;
        }
      }
      public ScheduledOccurrence Occurrence
      {
        get
        {
          return _occurrence.Target;
        }
      }
      public DateTime PrerollBegin
      {
        get
        {
          var scheduledEvent = Event;
          return scheduledEvent == null ? Begin : Begin - scheduledEvent.Preroll;
        }
      }
      public DateTime ModifiedBegin
      {
        get
        {
          if (!Modified.HasValue)
          {
            return Begin;
          }
          return Modified.Value.Begin;
        }
      }
      public DateTime ModifiedPrerollBegin
      {
        get
        {
          var scheduledEvent = Event;
          return scheduledEvent == null ? ModifiedBegin : ModifiedBegin - scheduledEvent.Preroll;
        }
      }
      public DateTime ModifiedEnd
      {
        get
        {
          if (!Modified.HasValue)
          {
            return End;
          }
          return Modified.Value.End;
        }
      }
      public DateTime PostrollEnd
      {
        get
        {
          var scheduledEvent = Event;
          return scheduledEvent == null ? End : End + scheduledEvent.Postroll;
        }
      }
      public DateTime ModifiedPostrollEnd
      {
        get
        {
          var scheduledEvent = Event;
          return scheduledEvent == null ? ModifiedEnd : ModifiedEnd + scheduledEvent.Postroll;
        }
      }
      public TimeSpan Duration
      {
        get
        {
          return End - Begin;
        }
      }
      public TimeSpan ModifiedDuration
      {
        get
        {
          return ModifiedEnd - ModifiedBegin;
        }
      }
      public TimeSpan PrePostDuration
      {
        get
        {
          return PostrollEnd - PrerollBegin;
        }
      }
      public TimeSpan ModifiedPrePostDuration
      {
        get
        {
          return ModifiedPostrollEnd - ModifiedPrerollBegin;
        }
      }
      public bool IsDisabled
      {
        get
        {
          if (Modified.HasValue)
          {
            return Modified.Value.IsDisabled;
          }
          return false;
        }
      }
      /// <summary>
      /// True when the edited instance, or the unedited one if there is no edit, has zero length.
      /// </summary>
      public bool IsOneShot
      {
        get
        {
          return ModifiedBegin == ModifiedEnd;
        }
      }
      public bool IsFirstNode
      {
        get
        {
          if (Occurrence != null)
          {
            // Compares the unedited Begin, so an edit does not change whether this is the first
            // instance.
            return Begin == Occurrence.Begin;
          }
          return false;
        }
      }
      public bool IsMasked
      {
        get
        {
          if (Occurrence != null)
          {
            // A throwaway search position is passed, so whatever IsMasked writes through the ref
            // is discarded.
            var ticks = 0L;
            return Occurrence.IsMasked(Begin.Ticks, ref ticks, true);
          }
          return false;
        }
      }
      /// <summary>
      /// Orders by edited begin less preroll, which is the earliest moment the instance occupies.
      /// </summary>
      public virtual int CompareTo(Node other)
      {
        return ModifiedPrerollBegin.CompareTo(other.ModifiedPrerollBegin);
      }
      public int CompareTo(object obj)
      {
        // A null or a non-Node argument returns -1, so this node sorts before it.
        var other = obj as Node;
        if (other == null)
        {
          return -1;
        }
        return CompareTo(other);
      }
    }
  }
}
