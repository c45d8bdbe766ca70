using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a chat message: sender, text and time, what kind of message it is, and to whom it
    /// went. The message records of every chat store derive from it.
    /// </summary>
    public class BaseMsgRecord : DataRecord
    {
        /// <summary>Number (account id) of the sender.</summary>
        public string number;
        public string text;
        public DateTime time;
        public MsgType msgType;
        public MsgNoticeType noticeType;
        /// <summary>Number (account id) of the receiver.</summary>
        public string toNumber;
        /// <summary>Display name of the receiver.</summary>
        public string toName;
    }
}
