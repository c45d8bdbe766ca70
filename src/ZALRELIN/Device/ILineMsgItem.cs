using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Line message.
    /// </summary>
    public interface ILineMsgItem : IMsgItem2
    {
    }
}
