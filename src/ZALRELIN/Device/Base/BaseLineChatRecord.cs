using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Line chat row.
    /// </summary>
    public class BaseLineChatRecord : BaseMsgThreadRecord
    {
        public int id;
        /// <summary>Line id (mid) of the chat.</summary>
        public string mid;
    }
}
