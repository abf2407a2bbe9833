/*
 * Defines three alarm state codes; every later name is an alias of one of them.
 */
namespace vsmPanel.Data;

public enum AlarmState
{
    Idle = 0xF000,
    Signaled = 0xF001,
    Processing = 0xF002,
    Inactive = Idle,
    Active = Signaled,
    ActiveAcknowledged = Processing,
    DisabledClear = Idle,
    IndependentClear = Idle,
}
