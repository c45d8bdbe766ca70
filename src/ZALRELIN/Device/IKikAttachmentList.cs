using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Attachments of a Kik message.
    /// </summary>
    public interface IKikAttachmentList : IAttachmentList, IMobileList<IAttachment>
    {
    }
}
