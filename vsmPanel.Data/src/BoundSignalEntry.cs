/*
 * Immutable record tying a signal Rsn to its BoundSignalType and a layer index, all fixed at
 * construction.
 */
namespace vsmPanel.Data
{
    public class BoundSignalEntry
    {
        public ulong SignalRsn { get; }
        public BoundSignalType SignalType { get; }
        public int LayerIndex { get; }

        public BoundSignalEntry(ulong signalRsn, BoundSignalType signalType, int layerIndex)
        {
            SignalRsn = signalRsn;
            SignalType = signalType;
            LayerIndex = layerIndex;
        }
    }
}
