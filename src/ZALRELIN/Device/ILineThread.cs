using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Line conversation.
    /// </summary>
    public interface ILineThread : IMsgThread
    {
    }
}
