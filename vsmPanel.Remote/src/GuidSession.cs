/*
 * Pairs a Guid with a session number that is checked to lie between 0 and 65535, then stored as a
 * ushort.
 */
using System;
using CommunityToolkit.Diagnostics;

namespace vsmPanel.Remote;

public sealed class GuidSession
{

    public GuidSession(Guid value, int sessionNumber)
    {
        Guard.IsBetweenOrEqualTo(sessionNumber, 0, ushort.MaxValue);

        Value = value;
        SessionNumber = (ushort)sessionNumber;
    }

    public Guid Value { get; }

    public ushort SessionNumber { get; }
}
