using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Viber calls.
    /// </summary>
    public interface IViberCallLogList : IMobileList<ICallItem>
    {
    }
}
