using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Viber message.
    /// </summary>
    public interface IViberMsgItem : IMsgItem2
    {
    }
}
