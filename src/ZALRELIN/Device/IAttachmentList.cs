using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The attachments of a message.
    /// </summary>
    public interface IAttachmentList : IMobileList<IAttachment>
    {
        IAttachment Add(String title, String fileName, String mimeType, MediaType mediaType);

        /// <summary>
        /// The attachment with this id, or null.
        /// </summary>
        IAttachment Find(object id);
    }
}
