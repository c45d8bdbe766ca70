using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Line message row.
    /// </summary>
    public class BaseLineMessageRecord : BaseMsgRecord
    {
        public int id;
    }
}
