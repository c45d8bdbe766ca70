using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Kik attachment of one message.
    /// </summary>
    public class BaseKikMsgAttachmentRecord : BaseAttachmentRecord
    {
    }
}
