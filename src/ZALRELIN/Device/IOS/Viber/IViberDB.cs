using System;

namespace ZALRELIN.Device.IOS.Viber
{
    /// <summary>
    /// Writes changes of the Viber threads and calls back to the Viber database. Each call returns
    /// the number of rows changed.
    /// </summary>
    internal interface IViberDB : IDisposable
    {
        int UpdateItem(ViberThread thread);
        int UpdateCallItem(ViberCallItem item);
        int ClearAll();
    }
}
