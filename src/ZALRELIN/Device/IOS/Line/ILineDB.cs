using System;

namespace ZALRELIN.Device.IOS.Line
{
    /// <summary>
    /// Writes changes of the Line threads back to the Line database. Each call returns the number
    /// of rows changed.
    /// </summary>
    internal interface ILineDB : IDisposable
    {
        int UpdateItem(LineThread thread);
        int ClearAll();
    }
}
