using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.SMS
{
    internal sealed partial class SMSDB5
    {
        private const string ThreadCountQuerySql =
            "select (select count(*) from msg_group) + (select count(*) from madrid_chat)";

        /// <summary>
        /// The database of an iOS 5 device, called like SMSDB6. There is no iOS 5 schema to create
        /// here: the database always comes from the device, so needCheckCreateDB changes nothing
        /// and a missing file stays missing (Exists tells).
        /// </summary>
        public SMSDB5(string dbPath, Version iOSVersion, bool needCheckCreateDB)
            : this(dbPath, iOSVersion)
        {
        }

        /// <summary>
        /// SMS groups and iMessage chats together, before GetThreads merges the ones with the same
        /// single address.
        /// </summary>
        public int GetThreadCount()
        {
            return Convert.ToInt32(this.helper.ExecuteScalar(ThreadCountQuerySql));
        }

        /// <summary>
        /// Order of the thread query: newest first, the higher id first at the same time.
        /// </summary>
        private static int CompareThread(IOSThreadRecord x, IOSThreadRecord y)
        {
            int result = y.time.CompareTo(x.time);
            return result != 0 ? result : y.id.CompareTo(x.id);
        }

        /// <summary>
        /// Order of the messages of a thread: oldest first, the lower id first at the same time.
        /// </summary>
        private static int CompareSmsItem(IOSSmsRecord x, IOSSmsRecord y)
        {
            int result = x.time.CompareTo(y.time);
            return result != 0 ? result : x.id.CompareTo(y.id);
        }

        internal partial class DBSmsPiecesRecord
        {
            /// <summary>
            /// Fills an attachment record of smsItem from this part; see SMSUtils.FillMmsPart.
            /// </summary>
            public void Fill(SmsItem smsItem, IOSAttachmentRecord record, string smsRootPath)
            {
                SMSUtils.FillMmsPart(smsItem, record, smsRootPath, ROWID, data, part_id, flags, content_type, content_loc);
            }
        }
    }
}
