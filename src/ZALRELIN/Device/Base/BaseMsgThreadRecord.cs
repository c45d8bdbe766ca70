using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a chat thread: the time of its last message, the text shown for it and the numbers
    /// (account ids) of the other members. The thread records of every chat store derive from it.
    /// </summary>
    public class BaseMsgThreadRecord : DataRecord
    {
        public DateTime time;
        public string snippet;
        public MsgNumberList numberInfos = new MsgNumberList();
    }
}
