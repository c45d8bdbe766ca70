using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Attachments of a WeChat message.
    /// </summary>
    public interface IWeChatAttachmentList : IAttachmentList, IMobileList<IAttachment>
    {
    }
}
