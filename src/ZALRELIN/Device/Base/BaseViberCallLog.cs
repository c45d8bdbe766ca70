using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Viber call row.
    /// </summary>
    public class BaseViberCallLog : BaseCalllogRecord
    {
    }
}
