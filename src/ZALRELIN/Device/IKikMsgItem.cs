using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kik message.
    /// </summary>
    public interface IKikMsgItem : IMsgItem2
    {
    }
}
