using System;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// Called on the agent's thread when its timer is due; <paramref name="now"/> is the UTC time
    /// of the dispatcher's timer pass.
    /// </summary>
    public delegate void AgentTimerDelegate(DateTime now);
}
