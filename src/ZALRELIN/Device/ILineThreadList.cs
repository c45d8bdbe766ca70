using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Line conversations.
    /// </summary>
    public interface ILineThreadList : IMsgThreadList, IMobileList<IMsgThread>
    {
        ILineThread Find(int id);
    }
}
