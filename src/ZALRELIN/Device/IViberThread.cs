using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Viber conversation.
    /// </summary>
    public interface IViberThread : IMsgThread
    {
    }
}
