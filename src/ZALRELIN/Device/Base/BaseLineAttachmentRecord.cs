using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Line attachment of one message.
    /// </summary>
    public class BaseLineAttachmentRecord : BaseAttachmentRecord
    {
        public string attachmentId;
    }
}
