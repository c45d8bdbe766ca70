using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kik conversation.
    /// </summary>
    public interface IKikThread : IMsgThread
    {
    }
}
