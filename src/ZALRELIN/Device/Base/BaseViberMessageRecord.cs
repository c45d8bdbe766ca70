using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Viber message row; a call shown in the chat keeps its call type and duration.
    /// </summary>
    public class BaseViberMessageRecord : BaseMsgRecord
    {
        public int id;
        public int attachmentid;
        public string state;
        public CallType calltype;
        public ExtCallType extcalltype;
        public TimeSpan duration;
    }
}
