using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WeChat message row of one Chat_ table.
    /// </summary>
    public class BaseWeChatMsgRecord : BaseMsgRecord
    {
        public int localid;
        public long serverid;
        /// <summary>Number of the Chat_ table the message is in.</summary>
        public int tableid;
    }
}
