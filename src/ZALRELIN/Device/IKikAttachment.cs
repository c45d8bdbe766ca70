using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kik message attachment.
    /// </summary>
    public interface IKikAttachment : IAttachment, IObjectIdKeyDataItem
    {
    }
}
