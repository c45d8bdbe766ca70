using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a message attachment (or text part) of sms.db.
    /// </summary>
    public class IOSAttachmentRecord : BaseAttachmentRecord
    {
        public string guid;
        /// <summary>Text of a text part.</summary>
        public string text;
        /// <summary>Uniform type identifier of the file (public.jpeg, ...).</summary>
        public string uti;
        public DateTime createTime;
        public DateTime modifiedTime;
        /// <summary>Size in bytes of the file on the device (attachment.total_bytes).</summary>
        public long fileSize;
        /// <summary>True when the preview is stored mirrored (sent bubbles of old iOS versions).</summary>
        public bool needFlipPreview;
    }
}
