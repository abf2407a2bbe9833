/*
 * Read-only view of which severities are enabled, plus an integer State.
 */
namespace Lanrotor.Common.Logging
{
    public interface IReadOnlySeverityMap
    {
        int State { get; }
        bool GetState(Severity severity);
    }
}
