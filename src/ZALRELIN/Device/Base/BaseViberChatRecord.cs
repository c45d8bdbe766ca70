using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Viber conversation row.
    /// </summary>
    public class BaseViberChatRecord : BaseMsgThreadRecord
    {
        public int id;
    }
}
