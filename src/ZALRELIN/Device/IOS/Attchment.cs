/*
 * Plain record for one message attachment, read through IOSAttachment.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 附件项
    /// </summary>
    public class Attchment
    {
        public int attchment_id;
        public int msg_id;
        public DateTime createtime;
        public string attchmentPath;
        public string attchmentName;
        public string attchmentsBackupName;
        public long attchmentSize;

        /// <summary>
        /// Ids start at -1 and strings start empty, so an unfilled record has no null text fields.
        /// </summary>
        public Attchment()
        {
            attchment_id = -1;
            msg_id = -1;
            createtime = new DateTime();
            attchmentPath = string.Empty;
            attchmentName = string.Empty;
            attchmentsBackupName = string.Empty;
            attchmentSize = 0;
        }
    }
}
