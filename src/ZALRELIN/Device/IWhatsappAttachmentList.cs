using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Attachments of a WhatsApp message.
    /// </summary>
    public interface IWhatsappAttachmentList : IAttachmentList, IMobileList<IAttachment>
    {
    }
}
