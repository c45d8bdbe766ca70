using System;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// The media file of a message (picture, video, voice, location snapshot) found by the chat
    /// app recovery (<see cref="AppRecover"/>). Messages point at it; it lives in native memory
    /// that stays valid until <see cref="AppRecover.Scan{T}"/> returns, so it is read in the
    /// callback.
    /// </summary>
    public struct DRChatAttachment
    {
        // Texts are UTF-16, zero-terminated, zero when there is none.
        internal int rowId;
        internal IntPtr path;
        internal IntPtr title;
        internal IntPtr mimeType;
        internal IntPtr localPath;
        internal IntPtr previewPath;
        internal IntPtr localThumb;
        internal MediaType mediaType;
        internal double duration;

        private static string Text(IntPtr text)
        {
            return text == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(text);
        }

        /// <summary>
        /// Copies the attachment into an attachment record: its row id, the path of the file on
        /// the device and of its preview, the local copies in the backup (empty when the backup
        /// does not hold them), title, name, MIME and media type, and play time.
        /// </summary>
        public void Fill(BaseAttachmentRecord record)
        {
            string devicePath = Text(path);
            record.id = rowId;
            record.path = devicePath;
            record.fileName = Path.GetFileName(devicePath);
            record.extension = Path.GetExtension(devicePath).TrimStart('.');
            record.title = Text(title);
            record.mimeType = Text(mimeType);
            record.mediaType = mediaType;
            record.previewPath = Text(previewPath);
            record.localpath = Text(localPath);
            record.localthumb = Text(localThumb);
            record.duration = duration;
        }
    }
}
