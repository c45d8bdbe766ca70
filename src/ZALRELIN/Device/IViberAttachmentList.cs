using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Attachments of a Viber message.
    /// </summary>
    public interface IViberAttachmentList : IAttachmentList, IMobileList<IAttachment>
    {
    }
}
