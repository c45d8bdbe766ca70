using System;
using System.Globalization;
using System.IO;
using System.Text;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.SMS
{
    /// <summary>
    /// The attachment side of SMSUtils: the message columns built from a message's attachments
    /// (attributed body, attachment info) and the reading of MMS parts and attachment rows into
    /// attachment records.
    /// </summary>
    internal static partial class SMSUtils
    {
        private const string MobileRoot = "/var/mobile/";
        private const string PartsRoot = "/var/mobile/Library/SMS/Parts/";

        /// <summary>Bytes after "streamtyped" in the header of an attachment info stream.</summary>
        private static readonly byte[] attachmentInfoHeader = new byte[] { 0x81, 0xE8, 0x03, 0x84, 0x01, 0x40, 0x84, 0x84, 0x84 };

        /// <summary>Bytes before the length of each guid string in an attachment info stream.</summary>
        private static readonly byte[] attachmentInfoEntryLead = new byte[] { 0x01, 0x95, 0x84, 0x01, 0x2B };

        /// <summary>
        /// The attributed body (typedstream) of a message made of the given attachments: the body
        /// text has the title of each text part and one U+FFFC per file, in attachment order, as
        /// the message text column is built. NSArchiver writes it as one run of text.
        /// </summary>
        public static byte[] GenerateAttachmentAttributedBody(AttachmentList attachments)
        {
            NSArchiver archiver = new NSArchiver();
            archiver.Add(GetAttachmentBodyText(attachments));
            return archiver.GetAttributeBody;
        }

        /// <summary>
        /// The attachment info column of an iOS 5 message: a typedstream of the guids of its file
        /// attachments, in order, which GetAttachments reads back (NSUnarchiver) to find the rows
        /// of madrid_attachment. Its layout: the 0x0B04 magic, "streamtyped", a 9-byte header,
        /// then for each guid 5 lead bytes, a one-byte length and the UTF-8 guid, then 0x86 0x86.
        /// A file attachment with no guid, or one too long for the length byte, is given a new
        /// upper-case guid here, which its madrid_attachment row then takes.
        /// </summary>
        public static byte[] GenerateAttachmentInfo(AttachmentList attachments)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write((ushort)0x0B04);
                writer.Write(Encoding.ASCII.GetBytes("streamtyped"));
                writer.Write(attachmentInfoHeader);
                foreach (Attachment attach in attachments)
                {
                    if (!attach.IsFile)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(attach.Guid) || Encoding.UTF8.GetByteCount(attach.Guid) > byte.MaxValue)
                    {
                        attach.Guid = Guid.NewGuid().ToString().ToUpper();
                    }
                    byte[] guid = Encoding.UTF8.GetBytes(attach.Guid);
                    writer.Write(attachmentInfoEntryLead);
                    writer.Write((byte)guid.Length);
                    writer.Write(guid);
                }
                writer.Write((ushort)0x8686);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Body text of a message made of attachments: the title of each text part and U+FFFC for
        /// each file.
        /// </summary>
        private static string GetAttachmentBodyText(AttachmentList attachments)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Attachment attach in attachments)
            {
                if (attach.IsFile)
                {
                    sb.Append('\uFFFC');
                }
                else
                {
                    sb.Append(attach.Title);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Media type of an attachment: image, video and audio from the MIME type, anything else
        /// from the extension (Unknown when there is none).
        /// </summary>
        internal static MediaType GetAttachmentMediaType(string mimeType, string extension)
        {
            if (!string.IsNullOrEmpty(mimeType))
            {
                if (mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                {
                    return MediaType.Image;
                }
                if (mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
                {
                    return MediaType.Video;
                }
                if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
                {
                    return MediaType.Audio;
                }
            }
            MediaType type = MediaTypeHelper.MediaTypeByExtension(extension);
            return type == MediaType.Picture ? MediaType.Image : type;
        }

        /// <summary>
        /// A device path under /var/mobile/ as iOS 7 and later store it ("~/Library/..."), else the
        /// path as it is.
        /// </summary>
        internal static string ToMobilePath(string path)
        {
            if (!string.IsNullOrEmpty(path) && path.StartsWith("~/", StringComparison.Ordinal))
            {
                return UnixPath.Combine(MobileRoot, path.Substring(2));
            }
            return path;
        }

        /// <summary>
        /// Local copy, in the backup folder localRootPath, of a file of the media domain
        /// (/var/mobile/...): the file named by its backup file id, flat or in the subfolder named
        /// by the id's first two characters. Empty for a path outside /var/mobile/.
        /// </summary>
        internal static string GetLocalBackupPath(string localRootPath, string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath) || !devicePath.StartsWith(MobileRoot, StringComparison.Ordinal))
            {
                return string.Empty;
            }
            string backupFileID = BackupService.GetBackupFileId("MediaDomain", devicePath.Substring(MobileRoot.Length));
            string localPath = PathUtils.Combine(localRootPath, backupFileID);
            if (!File.Exists(localPath))
            {
                localPath = PathUtils.Combine(localRootPath, backupFileID.Substring(0, 2), backupFileID);
            }
            return localPath;
        }

        /// <summary>
        /// Fills an attachment record from a part (msg_pieces row) of an MMS of iOS 4 and 5. A text
        /// part (flags 4, no MIME type, or text/plain, as MsgPiecesTable writes them) carries its
        /// text in data and is no file. A file part lives where UpdateMsg puts it,
        /// Parts/{thread id low byte, hex}/{message id low 4 bits}/{message id}-{part}.{ext}, with
        /// its preview beside it as {message id}-{part}-preview; the local paths are their copies
        /// in the backup folder smsRootPath.
        /// </summary>
        internal static void FillMmsPart(SmsItem smsItem, IOSAttachmentRecord record, string smsRootPath,
            int rowId, byte[] data, int partId, int flags, string contentType, string contentLoc)
        {
            record.id = rowId;
            record.mimeType = contentType;
            if (flags == 4 || string.IsNullOrEmpty(contentType)
                || contentType.StartsWith("text/plain", StringComparison.OrdinalIgnoreCase))
            {
                record.text = data != null ? Encoding.UTF8.GetString(data) : string.Empty;
                record.title = record.text;
                record.mediaType = MediaType.Text;
                return;
            }
            string extension = UnixPath.GetExtensionWithoutDot(contentLoc ?? string.Empty);
            record.fileName = contentLoc;
            record.title = contentLoc;
            record.extension = extension;
            record.mediaType = GetAttachmentMediaType(contentType, extension);
            string stem = string.Format(NumberFormatInfo.InvariantInfo, "{0:x2}/{1:d2}/{2}-{3}",
                smsItem.ThreadId & 0xFF, smsItem.Id & 0xF, smsItem.Id, partId);
            record.path = UnixPath.Combine(PartsRoot, string.IsNullOrEmpty(extension) ? stem : stem + "." + extension);
            record.previewPath = UnixPath.Combine(PartsRoot, stem + "-preview");
            record.localpath = GetLocalBackupPath(smsRootPath, record.path);
            record.localthumb = GetLocalBackupPath(smsRootPath, record.previewPath);
        }
    }
}
