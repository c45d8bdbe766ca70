using System;

namespace ZALRELIN.Device.IOS.Kik
{
    /// <summary>
    /// Writes changes of the Kik threads and messages back to the Kik database. Each call returns
    /// the number of rows changed.
    /// </summary>
    internal interface IKikDB : IDisposable
    {
        int UpdateThread(KikThread thread);
        int UpdateItem(KikMsgItem item);
        int ClearAll();
    }
}
