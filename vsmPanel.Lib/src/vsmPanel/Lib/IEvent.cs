namespace vsmPanel.Lib;

/// <summary>
/// Marks a type as a message that an IEventAggregator publishes to its subscribers.
/// </summary>
public interface IEvent
{
}
