using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Kik chat row.
    /// </summary>
    public class BaseKikChatRecord : BaseMsgThreadRecord
    {
        public int id;
    }
}
