/*
 * Read-only IAttachment view over one Attchment record; each property reads the record directly,
 * so later changes to the record show through.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    public class IOSAttachment : IAttachment
    {
        private Attchment record;

        public IOSAttachment(Attchment record)
        {
            this.record = record;
        }

        public int Id
        {
            get { return record.attchment_id; }
        }

        public int SmsId
        {
            get { return record.msg_id; }
        }

        public DateTime CreateTime
        {
            get { return record.createtime; }
        }

        public string Path
        {
            get { return record.attchmentPath; }
        }

        public string NameInDev
        {
            get { return record.attchmentName; }
        }

        public string BackupName
        {
            get { return record.attchmentsBackupName; }
        }

        public long Size
        {
            get { return record.attchmentSize; }
        }

        /// <summary>
        /// Returns the wrapped record itself to code in the same assembly, so edits made through it
        /// change what this wrapper reports.
        /// </summary>
        internal ZALRELIN.Device.IOS.Attchment iosAttchment
        {
            get { return record; }
        }
    }
}
