using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WhatsApp message attachment.
    /// </summary>
    public interface IWhatsappAttachment : IAttachment2, IObjectIdKeyDataItem
    {
        string PreviewPath { get; }
    }
}
