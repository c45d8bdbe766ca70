using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WeChat attachment of one message.
    /// </summary>
    public class BaseWeChatAttachmentRecord : BaseAttachmentRecord
    {
    }
}
