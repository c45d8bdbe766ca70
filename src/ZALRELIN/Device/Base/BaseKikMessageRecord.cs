using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Kik message row.
    /// </summary>
    public class BaseKikMessageRecord : BaseMsgRecord
    {
        public int id;
    }
}
