using System;
using System.IO;
using System.Reflection;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.SMS
{
    class DBAttachmentRecord
    {

        [Obfuscation(Exclude = true)]
        public int msg_id;

        [Obfuscation(Exclude = true)]
        public int id;

        [Obfuscation(Exclude = true)]
        public string guid;

        [Obfuscation(Exclude = true)]
        public string name;

        [Obfuscation(Exclude = true)]
        public string filename;

        [Obfuscation(Exclude = true)]
        public string mime_type;

        [Obfuscation(Exclude = true)]
        public long created_date;

        [Obfuscation(Exclude = true)]
        public long start_date;

        [Obfuscation(Exclude = true)]
        public int transfer_state;

        [Obfuscation(Exclude = true)]
        public long total_bytes;

        public DBAttachmentRecord()
        {
        }

        /// <summary>
        /// Builds a plain-text attachment from the given text, with a random id and an uppercase
        /// GUID. Each call seeds its own Random from a new GUID, so ids from calls made close
        /// together are not tied to the clock. The ids are still not checked for uniqueness.
        /// </summary>
        public DBAttachmentRecord(string text)
        {
            id = new Random(Guid.NewGuid().GetHashCode()).Next();
            guid = Guid.NewGuid().ToString().ToUpper();
            mime_type = "text/plain";
            name = text;
        }

        /// <summary>
        /// Fills an attachment record of smsItem from this row. A row with no file name is a text
        /// run of the body (see the text constructor): its text is the title and it is no file. A
        /// file row takes its device path (a "~/" path of iOS 7 and later is read as under
        /// /var/mobile/), its transfer name as file name (else the path's name), and its local
        /// copy and preview from the backup folder smsRootPath; a received message's preview may
        /// be stored mirrored. Times are seconds since 2001.
        /// </summary>
        public void Fill(SmsItem smsItem, IOSAttachmentRecord record, string smsRootPath, bool useHashFileName)
        {
            record.id = id;
            record.guid = guid;
            record.mimeType = mime_type;
            record.createTime = DateTimeUtils.DateTimeFrom2001(created_date);
            record.modifiedTime = DateTimeUtils.DateTimeFrom2001(start_date);
            record.fileSize = total_bytes;
            if (string.IsNullOrEmpty(filename))
            {
                record.text = name;
                record.title = name;
                record.mediaType = MediaType.Text;
                return;
            }

            string path = SMSUtils.ToMobilePath(filename);
            record.path = path;
            record.text = name;
            record.fileName = string.IsNullOrEmpty(name) ? UnixPath.GetFileName(path) : name;
            record.title = record.fileName;
            record.extension = UnixPath.GetExtensionWithoutDot(path);
            record.mediaType = SMSUtils.GetAttachmentMediaType(mime_type, record.extension);

            string localPath;
            string previewPath;
            string extension;
            bool needFlipPreview;
            // The preview name is made from the path without its extension, so a path with none
            // only gets its local copy.
            if (!string.IsNullOrEmpty(record.extension)
                && SMSUtils.DevicePathToLocalPath(smsRootPath, path, useHashFileName, smsItem.SendState == SmsSendState.Receive,
                    out localPath, out previewPath, out extension, out needFlipPreview))
            {
                record.localpath = localPath;
                record.localthumb = previewPath;
                record.needFlipPreview = needFlipPreview;
            }
            else
            {
                record.localpath = SMSUtils.GetLocalBackupPath(smsRootPath, path);
            }
        }

    }
}
