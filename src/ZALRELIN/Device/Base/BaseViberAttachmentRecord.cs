using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Viber attachment of one message.
    /// </summary>
    public class BaseViberAttachmentRecord : BaseAttachmentRecord
    {
    }
}
