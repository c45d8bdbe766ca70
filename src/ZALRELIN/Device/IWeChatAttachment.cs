using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat message attachment.
    /// </summary>
    public interface IWeChatAttachment : IAttachment, IObjectIdKeyDataItem
    {
        string PreviewPath { get; set; }
    }
}
