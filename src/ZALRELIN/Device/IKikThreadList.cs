using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kik conversations.
    /// </summary>
    public interface IKikThreadList : IMsgThreadList, IMobileList<IMsgThread>
    {
        IKikThread Find(int id);
    }
}
