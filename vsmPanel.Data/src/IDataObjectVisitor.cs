/*
 * A visitor over the data object types. Each Visit overload takes one concrete type plus
 * caller-supplied state and returns a result, so per-type operations can live outside those types.
 * TState carries context into a visit, and TResult is what each visit yields. An implementer must
 * supply every overload listed.
 */
using vsmPanel.Data.Export;

namespace vsmPanel.Data;

public interface IDataObjectVisitor<TState, TResult>
{
    TResult Visit(Alarm dataObject, TState state);
    TResult Visit(CommandHolder dataObject, TState state);
    TResult Visit(DialogOpenCommand dataObject, TState state);
    TResult Visit(Gadget dataObject, TState state);
    TResult Visit(LabelCategory dataObject, TState state);
    TResult Visit(LabelCategoryHolder dataObject, TState state);
    TResult Visit(LayerInfoPoolHandle dataObject, TState state);
    TResult Visit(Notification dataObject, TState state);
    TResult Visit(RawResource dataObject, TState state);
    TResult Visit(RecordingHolder dataObject, TState state);
    TResult Visit(ReportingEntry dataObject, TState state);
    TResult Visit(Schedule dataObject, TState state);
    TResult Visit(ScheduledAction dataObject, TState state);
    TResult Visit(ScheduledActionHolder dataObject, TState state);
    TResult Visit(ScheduledEvent dataObject, TState state);
    TResult Visit(ScheduledOccurrence dataObject, TState state);
    TResult Visit(SchedulingChannel dataObject, TState state);
    TResult Visit(Signal dataObject, TState state);
    TResult Visit(SignalFamily dataObject, TState state);
    TResult Visit(StorageDisc dataObject, TState state);
    TResult Visit(StorageObject dataObject, TState state);
    TResult Visit(StorageFolder dataObject, TState state);
    TResult Visit(Timer dataObject, TState state);
    TResult Visit(TimerHolder dataObject, TState state);
    TResult Visit(View dataObject, TState state);
    TResult Visit(VisualLink dataObject, TState state);
    /// <summary>
    /// VisualLink.Signal and VisualLink.Path are nested types with their own overloads, separate
    /// from the Signal overload. The overload is chosen from the argument's compile-time type.
    /// </summary>
    TResult Visit(VisualLink.Signal dataObject, TState state);
    TResult Visit(VisualLink.Path dataObject, TState state);
}
