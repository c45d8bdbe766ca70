using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Viber conversations.
    /// </summary>
    public interface IViberThreadList : IMsgThreadList, IMobileList<IMsgThread>
    {
        IViberThread Find(int id);
    }
}
