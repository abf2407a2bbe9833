/*
 * Pairs a scheduling channel with its lane count, top and bottom cut values and its changeable
 * layout state; equality and hashing use only Rsn, so two descriptions of the same channel match
 * whatever their lanes or cuts.
 */
using vsmPanel.Data;

namespace vsmPanel.Presentation.Controls;

public class ChannelDescription
{
    public ChannelDescription(SchedulingChannel channel, int lanes, int topCut, int bottomCut)
    {
        Channel = channel;
        Lanes = lanes;
        TopCut = topCut;
        BottomCut = bottomCut;
        IsCollapsed = false;

        // Rsn is copied once here, so a later change to the channel's Rsn does not change equality
        // or the hash.
        Rsn = channel.Rsn;
    }

    public ulong Rsn { get; private set; }

    public int Lanes { get; private set; }

    public int TopCut { get; private set; }

    public int BottomCut { get; private set; }
    public SchedulingChannel Channel { get; private set; }

    public double ChannelHeight { get; set; }

    public bool IsCollapsed { get; set; }

    public override string ToString()
    {
        return $"[{Rsn}] Lanes={Lanes} CutTop={TopCut} CutBottom={BottomCut}";
    }

    public override bool Equals(object? obj)
    {
        return (obj is ChannelDescription) && obj is not null && Rsn == ((ChannelDescription)obj).Rsn;
    }

    public override int GetHashCode()
    {
        return (int)Rsn;
    }
}
