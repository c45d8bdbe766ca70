/*
 * Reads and writes an iOS SMS SQLite database made of the tables msg_group, group_member, message
 * and msg_pieces. Reads run fixed SQL through one SqliteHelper and map each row into a small
 * record class (DBThreadRecord, DBSmsRecord, DBSmsPiecesRecord), whose Fill copies the values into
 * the app-facing IOS*Record objects. Writes dispatch on each item's DataItemState. Delete runs
 * parameterized statements; Modify and New build a table-shaped object (GroupTable, MessageTable,
 * MsgPiecesTable, GroupMemberTable) and pass it to SqliteHelperHelper.UpdateTableByDataItem. For
 * New, the row id is read back from the shared connection right after the insert, so threads must
 * be saved before their messages, and messages before their attachments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;
using System.Threading;
using System.Xml.Serialization;

namespace ZALRELIN.Device.IOS.SMS {
    /// <summary>
    /// sms.db数据库访问类
    /// </summary>
    sealed internal class SMSDB4 : ISMSDB, IDisposable {
        /// <summary>
        /// iOS版本号
        /// </summary>
        private Version iOSVersion;
        /// <summary>
        /// 数据库文件路径
        /// </summary>
        private string dbPath;

        /// <summary>
        /// SQLite Helper
        /// </summary>
        private SqliteHelper helper;

        #region SqlScripts
        /// <summary>
        /// Row shape for SMSThreadsQuerySql. The field names match that query's column aliases. The
        /// query's subject column has no field here.
        /// </summary>
        internal class DBThreadRecord {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public int msgcount;

            [Obfuscation]
            public int unread_count;

            [Obfuscation]
            public int lastmsgid;

            [Obfuscation]
            public string number;

            [Obfuscation]
            public string text;

            [Obfuscation]
            public long date;

            public DBThreadRecord() {}

            /// <summary>
            /// Unread state is derived from the count alone: unread_count 0 gives read true, and
            /// any other value gives false. When number is null or empty, record.numbers is left as
            /// it was.
            /// </summary>
            public void Fill(IOSThreadRecord record) {
                record.id = id;
                record.msgcount = msgcount;
                record.unreadcount = unread_count;
                record.snippet = text;
                record.time = DateTimeUtils.DateTimeFrom1970(date);
                record.read = (unread_count == 0);
                if (!string.IsNullOrEmpty(number)) {
                    // The separator matches group_concat(address, ';') in the thread query, so a
                    // value "111;222" becomes two numbers, "111" and "222".
                    record.numbers = number.Split(';');
                }
            }
        }

        private static readonly string[] DeleteSMSThreadSqls = new string[] {"delete from msg_group where ROWID=@id", "delete from group_member where group_id=@id"};
        /// <summary>
        /// Row shape shared by SMSItemsQuerySql and SMSThreadItemsQuerySql. The number field is
        /// filled from message.address through the "as number" alias.
        /// </summary>
        internal class DBSmsRecord {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public string subject;

            [Obfuscation]
            public string text;

            [Obfuscation]
            public string number;

            [Obfuscation]
            public long date;

            [Obfuscation]
            public bool is_read;

            [Obfuscation]
            public int flags;

            public DBSmsRecord() {}

            /// <summary>
            /// record.read is first taken from is_read. The flags switch below then overrides it
            /// only for received messages.
            /// </summary>
            public void Fill(IOSSmsRecord record) {
                record.id = this.id;
                record.subject = this.subject;
                record.text = this.text;
                record.number = this.number;
                record.read = this.is_read;
                record.time = DateTimeUtils.DateTimeFrom1970(this.date);

                // SMSFlags.None and UnRead are both 0, so the None case also covers UnRead. Some
                // traced values: flags 2 gives Receive with read true whatever is_read says. Flags
                // 3 or 0x4003 give SendComplete and keep is_read. Flags 0x21 or 0x23 give
                // SendFailed. Any other value, such as 5 (Sent5), falls to default and gives
                // SendComplete.
                switch ((SMSFlags)flags) {
                    case SMSFlags.None:
                        record.sendstate = SmsSendState.Receive;
                        record.read = false;
                        break;
                    case SMSFlags.Read:
                        record.sendstate = SmsSendState.Receive;
                        record.read = true;
                        break;

                    case SMSFlags.Sent:
                    case SMSFlags.SentAsText:
                        record.sendstate = SmsSendState.SendComplete;
                        break;
                    case SMSFlags.SentError:
                    case SMSFlags.SentError2:
                        record.sendstate = SmsSendState.SendFailed;
                        break;
                    default:
                        record.sendstate = SmsSendState.SendComplete;
                        break;
                }
                // smstype always starts at 0 here. GetAttachments later sets the owning SmsItem's
                // SmsType to Mms when the message has rows in msg_pieces.
                record.smstype = 0;
            }
        }

        /// <summary>
        /// Removes only the message row with that ROWID. Its msg_pieces rows are not deleted by
        /// this statement.
        /// </summary>
        private static readonly string[] DeleteSMSSqls = new string[] {"delete from message where ROWID=@id"};
        /// <summary>
        /// Row shape for the "select *" in SMSMMSAttachmentQuerySql. The field names match
        /// msg_pieces column names.
        /// </summary>
        internal class DBSmsPiecesRecord {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public byte[] data;

            [Obfuscation]
            public int part_id;

            [Obfuscation]
            public int preview_part;

            [Obfuscation]
            public int height;

            [Obfuscation]
            public int version;

            [Obfuscation]
            public int flags;

            [Obfuscation]
            public string content_type;

            [Obfuscation]
            public int content_id;

            [Obfuscation]
            public string content_loc;

            [Obfuscation]
            public byte[] headers;

            public DBSmsPiecesRecord() {}

            /// <summary>
            /// Fills an attachment record of smsItem from this part; see SMSUtils.FillMmsPart.
            /// </summary>
            public void Fill(SmsItem smsItem, IOSAttachmentRecord record, string smsRootPath) {
                // Only ROWID, data, part_id, flags, content_type and content_loc are passed on.
                // The other mapped columns play no part in the attachment record.
                SMSUtils.FillMmsPart(smsItem, record, smsRootPath, ROWID, data, part_id, flags, content_type, content_loc);
            }
        }

        /// <summary>
        /// Removes a single msg_pieces row by its ROWID, which is the Attachment's Id.
        /// </summary>
        private static readonly string[] DeleteSMSAttachmentSql = new string[] {"delete from msg_pieces where ROWID=@id"};
        /// <summary>
        /// Values written to msg_group by UpdateThread. The XmlRoot name matches the target table.
        /// </summary>
        [XmlRootAttribute("msg_group")]
        internal class GroupTable {
            /// <summary>
            /// 对应group_id
            /// </summary>
            [Obfuscation]
            public int ROWID;

            /// <summary>
            /// 对话人数
            /// </summary>
            [Obfuscation]
            public int type;

            /// <summary>
            /// 最新消息Id
            /// </summary>
            [Obfuscation]
            public int newest_message;

            /// <summary>
            /// 未读数
            /// </summary>
            [Obfuscation]
            public int unread_count;

            /// <summary>
            /// 地址Hash
            /// </summary>
            [Obfuscation]
            public int hash;

            /// <summary>
            /// thread.Record must be an IOSThreadRecord; with any other type the "as" cast yields
            /// null and the next line throws. type becomes 1 only with two or more numbers,
            /// otherwise 0. newest_message is the Id of the last element of thread.Items, and stays
            /// 0 when the thread has no items.
            /// </summary>
            public GroupTable(SmsThread thread) {
                IOSThreadRecord record = thread.Record as IOSThreadRecord;
                this.ROWID = record.id;
                this.type = 0;

                if (record.numbers != null && record.numbers.Length > 1) {
                    this.type = 1;
                }
                if (thread.Items.Count > 0) {
                    this.newest_message = (thread.Items[thread.Items.Count -1]).Id;
                }
                this.unread_count = record.unreadcount;
                this.hash = this.CalcNumbersHash(record.numbers);
            }

            /// <summary>
            /// Joins the last four characters of each number, or the whole number when it has four
            /// or fewer characters, then hashes the UTF-8 bytes. For example, ["0012345678", "555"]
            /// gives the string "5678555". A null or empty array gives 0.
            /// </summary>
            private int CalcNumbersHash(string[] phonenums) {
                if (phonenums != null && phonenums.Length > 0) {
                    StringBuilder sb = new StringBuilder();
                    foreach (string num in phonenums) {
                        if (num.Length > 4) {
                            sb.Append(num.Substring(num.Length - 4));
                        } else {
                            sb.Append(num);
                        }
                    }

                    return CalcHash(Encoding.UTF8.GetBytes(sb.ToString()));
                } else {
                    return 0;
                }
            }

            /// <summary>
            /// FNV-1a with the 32-bit offset basis and prime: each byte is XORed in, then the value
            /// is multiplied. The arithmetic runs in unchecked 64-bit longs. The low 32 bits of a
            /// product depend only on the low 32 bits of its operands, so the final (int) cast
            /// equals the 32-bit FNV-1a result as a signed int. Empty input returns 0, not the
            /// offset basis.
            /// </summary>
            private int CalcHash(byte[] bt) {
                if (bt != null && bt.Length > 0) {
                    long v1 = 0;
                    long v2 = unchecked((int)0x811C9DC5);
                    for (int i = 0; i < bt.Length; i++) {
                        v1 = unchecked((int)0x01000193 * (v2 ^ bt[i]));
                        v2 = v1;
                    }
                    return (int)v2;
                }else {
                    return 0;
                }
            }
        }

        private const string SmsCountQuerySql = "select count(*) from message";
        /// <summary>
        /// Values for a madrid_attachment row built from an Attachment. Its two dates use
        /// DateTimeUtils.ToEpoch2001, while MessageTable uses ToEpoch1970.
        /// </summary>
        [XmlRootAttribute("madrid_attachment")]
        internal class AttachmentTable {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public string attachment_guid;

            [Obfuscation]
            public long created_date;

            [Obfuscation]
            public long start_date;

            [Obfuscation]
            public string filename;

            [Obfuscation]
            public string uti_type;

            [Obfuscation]
            public string mime_type;

            [Obfuscation]
            public int transfer_state;

            [Obfuscation]
            public bool is_incoming;

            [Obfuscation]
            public int message_id;

            /// <summary>
            /// uti_type comes from the MIME type when one is set, otherwise from the extension, and
            /// stays null when neither is set. transfer_state is fixed at 5 and message_id at -1.
            /// is_incoming is true only when the owning SmsItem's SendState is Receive.
            /// </summary>
            public AttachmentTable(Attachment attach) {
                IOSAttachmentRecord record = attach.Record as IOSAttachmentRecord;
                this.ROWID = record.id;
                this.attachment_guid = record.guid;
                this.created_date = (long)DateTimeUtils.ToEpoch2001(record.createTime);
                this.start_date = (long)DateTimeUtils.ToEpoch2001(record.modifiedTime);
                this.filename = record.path;
                if (!string.IsNullOrEmpty(record.mimeType)) {
                    this.uti_type = MimeTypes.UTIByMimeType(record.mimeType);
                } else if (!string.IsNullOrEmpty(record.extension)) {
                    this.uti_type = MimeTypes.UTIByExtension(record.extension);
                }
                this.mime_type = record.mimeType;
                this.transfer_state = 5;
                this.is_incoming = (attach.SmsItem.SendState == SmsSendState.Receive);
                this.message_id = -1;
            }
        }

        /// <summary>
        /// The first join concatenates each group's member addresses with ';'. The second groups
        /// messages by group_id: msgcount counts rows, unread_count counts rows with read = 0, and
        /// lastmsgid is max(ROWID). With max() as the only min/max aggregate, SQLite takes the bare
        /// text, subject and date columns from the row with the highest ROWID, which is the newest
        /// message. Groups with no messages get NULL statistics. Rows sort by date, newest first,
        /// then by id.
        /// </summary>
        private const string SMSThreadsQuerySql = "select chat.ROWID as id, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, handle.address as number from msg_group as chat left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, count(case when msg.read == 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id order by date desc, id desc";
        /// <summary>
        /// Values written to msg_pieces by UpdateAttachment. content_id is a string here, although
        /// DBSmsPiecesRecord reads it as an int.
        /// </summary>
        [XmlRootAttribute("msg_pieces")]
        internal class MsgPiecesTable {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public int message_id;

            [Obfuscation]
            public byte[] data;

            [Obfuscation]
            public int part_id;

            [Obfuscation]
            public int preview_part;

            [Obfuscation]
            public string content_type;

            [Obfuscation]
            public int height;

            [Obfuscation]
            public int version;

            [Obfuscation]
            public int flags;

            [Obfuscation]
            public string content_id;

            [Obfuscation]
            public string content_loc;

            [Obfuscation]
            public byte[] headers;

            /// <summary>
            /// Builds a second row from an existing piece. It copies only message_id and part_id,
            /// sets preview_part to the source's part_id, content_type to empty and version to 1.
            /// ROWID, data, flags and content_id keep their defaults, and a null content_id keeps
            /// this row out of SMSMMSAttachmentQuerySql results.
            /// </summary>
            public MsgPiecesTable(MsgPiecesTable piece) {
                this.message_id = piece.message_id;
                this.part_id = piece.part_id;
                this.preview_part = piece.part_id;
                this.content_type = string.Empty;
                this.version = 1;
            }

            /// <summary>
            /// part_id and content_id are set only for a non-negative Index: Index 0 gives part_id
            /// 0 and content_id "1". A negative Index leaves content_id null, so the reading query
            /// skips the row. A piece with no MIME type, or of text media type, gets flags 4, and
            /// its text becomes UTF-8 data when the text is not empty.
            /// </summary>
            public MsgPiecesTable(Attachment attach) {
                IOSAttachmentRecord record = attach.Record as IOSAttachmentRecord;

                this.ROWID = record.id;
                this.message_id = attach.SmsItem.Id;
                this.content_loc = record.fileName;
                this.content_type = attach.MimeType;
                int index = attach.Index;
                if (index >= 0) {
                    this.part_id = index;
                    this.content_id = (index + 1).ToString();
                }

                if (string.IsNullOrEmpty(attach.MimeType) || attach.MediaType == MediaType.Text) {
                    this.flags = 4;
                    if (!string.IsNullOrEmpty(record.text)) {
                        this.data = Encoding.UTF8.GetBytes(record.text);
                    }
                }
                this.version = 1;
                this.preview_part = -1;
            }
        }

        /// <summary>
        /// number comes from message.address, not from the joined member list. There is no ORDER
        /// BY, so SQLite does not fix the row order.
        /// </summary>
        private const string SMSItemsQuerySql = "select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";
        /// <summary>
        /// Row shape for group_member. QueryGroupMembers returns it, and UpdateThread uses it again
        /// for inserts.
        /// </summary>
        [XmlRootAttribute("group_member")]
        internal class GroupMemberTable {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public int group_id;

            [Obfuscation]
            public string address;

            [Obfuscation]
            public string country;

            public GroupMemberTable() {}
        }

        private const string SMSThreadItemsQuerySql = "select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id  where message.group_id=@chat_id";
        /// <summary>
        /// Values that UpdateMsg writes to the message table.
        /// </summary>
        [XmlRootAttribute("madrid_chat")]
        internal class MessageTable {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public string address;

            [Obfuscation]
            public long date;

            [Obfuscation]
            public string text;

            [Obfuscation]
            public int flags;

            [Obfuscation]
            public int replace;

            [Obfuscation]
            public string svc_center;

            [Obfuscation]
            public int group_id;

            [Obfuscation]
            public int association_id;

            [Obfuscation]
            public int height;

            [Obfuscation]
            public int UIFlags;

            [Obfuscation]
            public int version;

            [Obfuscation]
            public string subject;

            [Obfuscation]
            public string country;
            [Obfuscation]
            public byte[] headers;

            [Obfuscation]
            public byte[] recipients;

            [Obfuscation]
            public bool read;

            /// <summary>
            /// group_id comes from item.Thread.Id, so a new thread must already be saved.
            /// recipients is a plist array that holds only this message's address. country comes
            /// from the owning device's region.
            /// </summary>
            public MessageTable(SmsItem item) {
                IOSSmsRecord record = item.Record as IOSSmsRecord;

                this.ROWID = record.id;
                this.text = record.text;
                this.subject = record.subject;

                IOSDeviceInfo deviceInfo = item.Thread.Owner.Device.DeviceInfo;
                this.country = deviceInfo.TwoLetterRegionName;
                this.group_id = item.Thread.Id;
                this.address = record.number;
                NSArray recipients = new NSArray();
                recipients.Add(this.address);
                this.recipients = PListHelper.ToPlist(recipients);
                this.date = (long)DateTimeUtils.ToEpoch1970(item.Time);
                SMSFlags tmpFlags = SMSFlags.None;
                // Failed, cancelled, waiting and stopped sends all become SentError (0x21), and
                // DBSmsRecord.Fill reads 0x21 back as SendFailed. So a WaitForSend message reads
                // back as SendFailed. A send state not listed here keeps None (0).
                switch (record.sendstate) {
                    case SmsSendState.SendFailed:
                    case SmsSendState.SendCancel:
                    case SmsSendState.WaitForSend:
                    case SmsSendState.Stop:
                        tmpFlags = SMSFlags.SentError;
                        break;
                    case SmsSendState.Receive:
                        if (record.read) {
                            tmpFlags = SMSFlags.Read;
                        } else {
                            tmpFlags = SMSFlags.None;
                        }
                        break;
                    case SmsSendState.SendComplete:
                        tmpFlags = SMSFlags.Sent;
                        break;
                }
                this.flags = (int)tmpFlags;
                // read is true for every non-zero flag, so every sent-side message and every read
                // received message count as read. Only an unread received message stores false.
                this.read = (tmpFlags != SMSFlags.None);
            
                this.version = 0;
                this.UIFlags = 0;
            }
        }

        /// <summary>
        /// Returns the parts of one message ordered by content_id. Rows with a null content_id are
        /// left out, and this includes the rows made by the MsgPiecesTable copy constructor.
        /// </summary>
        private const string SMSMMSAttachmentQuerySql = "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";
        /// <summary>
        /// Empties all four tables. ClearAll runs these statements in this order through one
        /// ExecuteNonQuery call.
        /// </summary>
        private static readonly string[] ClearAllSqls = new string[]{
                                                                        "delete from msg_group",
                                                                        "delete from group_member",
                                                                        "delete from message",
                                                                        "delete from msg_pieces"
                                                                    };
        /// <summary>
        /// Finds members of one group whose address matches exactly. UpdateThread uses it to avoid
        /// inserting a member that already exists.
        /// </summary>
        private const string SMSGroupMemberQuerySql = "select * from group_member where group_id=@group_id and address=@address";

        /// <summary>
        /// Registers the read and delete_attachment_path SQLite functions once per type, while
        /// holding SqliteHelper.SyncRoot.
        /// </summary>
        static SMSDB4() {
            lock (SqliteHelper.SyncRoot) {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The SqliteHelper is created here on dbPath, even when no file exists there. Exists only
        /// reports on the file and does not look at the helper.
        /// </summary>
        public SMSDB4(string dbPath, Version iOSVersion) {
            this.iOSVersion = iOSVersion;
            this.dbPath = dbPath;
            // The connection opens read-write unless made read-only; no flag is needed for it.
            helper = new SqliteHelper(this.dbPath, SQLiteConnectionFlags.Default);
        }

        /// <summary>
        /// Dispose(false) releases nothing, because the helper is freed only on the disposing path.
        /// </summary>
        ~SMSDB4() {
            this.Dispose(false);
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The helper is released only when disposing is true, that is, from Dispose(). The field
        /// is not cleared afterwards.
        /// </summary>
        public void Dispose(bool disposing) {
            if (disposing) {
                if (helper != null) {
                    helper.Dispose();
                }
            }
        }
        #endregion

        #region IDBTool Method
        /// <summary>
        /// Starts no transaction or batch. Each Update* call writes through the helper as it runs.
        /// </summary>
        public void BeginUpdate() {
        }

        public void EndUpdate() {
        }

        /// <summary>
        /// 是否存在数据
        /// </summary>
        public bool Exists {
            get {
                return File.Exists(dbPath);
            }
        }


        /// <summary>
        /// Each record that is kept gets its own chat ROWID in Ids. GetItems(SmsThread) then
        /// queries messages for every id in that list.
        /// </summary>
        public IList<IOSThreadRecord> GetThreads() {
            List<IOSThreadRecord> list = new List<IOSThreadRecord>();
            IList<DBThreadRecord> records = this.QueryThreads();
            foreach (DBThreadRecord record in records) {
                IOSThreadRecord thRecord = new IOSThreadRecord();
                record.Fill(thRecord);
                if (thRecord.time != DateTime.MinValue) {//可能外部破坏导致记录时间不正常，此时直接跳过
                    list.Add(thRecord);
                    thRecord.Ids.Add(record.id);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns every message row across all groups. Unlike GetItems(SmsThread), it leaves
        /// chat_id unset.
        /// </summary>
        public IList<IOSSmsRecord> GetItems() {
            List<IOSSmsRecord> list = new List<IOSSmsRecord>();
            IList<DBSmsRecord> records = this.QueryItems();
            foreach (DBSmsRecord record in records) {
                IOSSmsRecord smsRecord = new IOSSmsRecord();
                record.Fill(smsRecord);
                list.Add(smsRecord);
            }

            return list;
        }
        #endregion

        /// <summary>
        /// When Ids exists but is empty, it is seeded with thread.Id so at least one group is
        /// queried. Every message found is given chat_id = thread.Id, so with Ids [4, 9] and
        /// thread.Id 4, messages of groups 4 and 9 all get chat_id 4.
        /// </summary>
        public IList<IOSSmsRecord> GetItems(SmsThread thread) {
            if (thread.Record.Ids != null && thread.Record.Ids.Count == 0) {
                thread.Record.Ids.Add(thread.Id);
            }

            List<IOSSmsRecord> list = new List<IOSSmsRecord>();
            foreach (int id in thread.Record.Ids) {
                IList<DBSmsRecord> records = this.QueryItems(id);
                foreach (DBSmsRecord record in records) {
                    IOSSmsRecord smsRecord = new IOSSmsRecord();
                    record.Fill(smsRecord);
                    smsRecord.chat_id = thread.Id;
                    list.Add(smsRecord);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取某条短信中的彩信附件信息
        /// </summary>
        /// <param name="smsItem">短信对象</param>
        /// <param name="smsRootPath">附件根路径</param>
        /// <param name="useHashFileName">是否采用Hash文件名形式（不包括文件名）</param>
        /// <returns>每个彩信附件或短信正文部分对应的IOSAttachmentRecord</returns>
        public IList<IOSAttachmentRecord> GetAttachments(SmsItem smsItem, string smsRootPath, bool useHashFileName) {
            List<IOSAttachmentRecord> attachments = new List<IOSAttachmentRecord>();
            IList<DBSmsPiecesRecord> attachRecords = this.QueryMMSAttachments(smsItem.Id);
            if (attachRecords != null && attachRecords.Count > 0) {
                smsItem.SmsType = SmsType.Mms;

                foreach (DBSmsPiecesRecord attachRecord in attachRecords) {
                    IOSAttachmentRecord record = new IOSAttachmentRecord();
                    attachRecord.Fill(smsItem, record, smsRootPath);
                    attachments.Add(record);
                }
            }

            return attachments;
        }

        /// <summary>
        /// 获取全部关联的附件（包括短信正文，彩信附件）路径
        /// </summary>
        /// <returns>附件全路径</returns>
        public IList<string> GetAllAttachmentFileFullNameList() {
            return null;
        }

        public long GetTotalAttachmentSize() {
            return 0;
        }

        /// <summary>
        /// After an insert, the new row id is written back into dataItem.Id. Later writes use that
        /// id: the attachment paths and message_id of pieces. It must be read before any other
        /// insert runs on the same connection.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object dataObj) {
            int rowsAffected = SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, dataObj);
            if (dataItem.ItemState == DataItemState.New) {
                dataItem.Id = this.GetLastInsertRowId();
            }
            return rowsAffected;
        }
        #region ISMSDB 成员

        /// <summary>
        /// 修改会话记录
        /// </summary>
        /// <param name="thread">会话记录</param>
        /// <returns></returns>
        public int UpdateThread(SmsThread thread) {
            // Dispatches on ItemState. None writes nothing and returns 0.
            int count = 0;

            DataItemState itemState = thread.ItemState;
            switch (itemState) {
                case DataItemState.None:
                    break;
                case DataItemState.Delete:
                    count = this.DeleteThread(thread);
                    break;
                case DataItemState.Modify:
                    // Called before GroupTable is built, which reads record.numbers to set type
                    // and hash.
                    thread.AddAllSmsNumbers();
                    GroupTable table = new GroupTable(thread);
                    count = this.UpdateTableByDataItem("msg_group", thread, table);
                    break;
                case DataItemState.New:
                    thread.AddAllSmsNumbers();
                    SmsType smsType = thread.SmsType;
                    int groupId = 0;

                    // Ids is cleared so that, after the insert, it holds only the new group's row
                    // id. That id also becomes thread.Id and each item's ThreadId. MessageTable
                    // and the attachment paths in UpdateMsg read these values, so messages must be
                    // saved after their thread.
                    thread.Record.Ids.Clear();
                    GroupTable tmpGroupTable = new GroupTable(thread);
                    count = SqliteHelperHelper.UpdateTableByDataItem(helper, "msg_group", thread.ItemState, tmpGroupTable);
                    groupId = this.GetLastInsertRowId();
                    thread.Id = groupId;
                    thread.Record.Ids.Add(groupId);
                    foreach (SmsItem item in thread.Items) {
                        item.ThreadId = groupId;
                    }

                    GroupMemberTable tmpGroupMemberTable = new GroupMemberTable();
                    foreach (string number in thread.Numbers) {
                        // The lookup uses groupId, the id of the group just inserted. A matching
                        // row found here replaces the reused object. From then on, a number with
                        // no match writes over that found object's fields.
                        IList<GroupMemberTable> datas = this.QueryGroupMembers(groupId, number);
                        if (datas != null && datas.Count > 0) {
                            tmpGroupMemberTable = datas[0];
                        } else {
                            // ROWID is reset to 0 before each insert of a member that is not yet
                            // stored.
                            tmpGroupMemberTable.ROWID = 0;
                            tmpGroupMemberTable.group_id = groupId;
                            tmpGroupMemberTable.address = number;
                            tmpGroupMemberTable.country = thread.Owner.Device.DeviceInfo.TwoLetterRegionName;
                            // The new ROWID is stored only when the insert reports affected rows.
                            if (SqliteHelperHelper.UpdateTableByDataItem(helper, "group_member", DataItemState.New, tmpGroupMemberTable) > 0) {
                                tmpGroupMemberTable.ROWID = this.GetLastInsertRowId();
                            }
                        }
                    }
                    break;
            }
            return count;
        }

        /// <summary>
        /// 修改消息记录
        /// </summary>
        /// <param name="item">消息记录</param>
        /// <returns></returns>
        public int UpdateMsg(SmsItem item) {
            // For New, UpdateTableByDataItem first replaces item.Id with the inserted row id, and
            // only then are the attachment paths built from it.
            int count = 0;

            DataItemState itemState = item.ItemState;
            switch (itemState) {
                case DataItemState.None:
                    break;
                case DataItemState.Delete:
                    count = this.DeleteSms(item);
                    break;
                case DataItemState.Modify:
                    MessageTable msgTable = new MessageTable(item);
                    count = this.UpdateTableByDataItem("message", item, msgTable);
                    break;
                case DataItemState.New:
                    msgTable = new MessageTable(item);
                    count = this.UpdateTableByDataItem("message", item, msgTable);

                    foreach (Attachment attach in item.Attachments) {
                        // Example: ThreadId 300, Id 37, Index 0 and Extension "jpg". 300 & 0xFF is
                        // 0x2C, giving "2c"; 37 & 0xF is 5, giving "05". The path ends
                        // "Parts/2c/05/37-0.jpg". The second folder is decimal, "00" to "15".
                        // These paths are set only on the in-memory objects.
                        attach.Path = UnixPath.Combine("/var/mobile/Library/SMS/Parts/", string.Format(NumberFormatInfo.InvariantInfo, 
                                                                                                        "{0:x2}/{1:d2}/{2}-{3}.{4}",
                                                                                                        item.ThreadId & 0xFF, item.Id & 0xF, item.Id, attach.Index, attach.Extension));
                        attach.Record.previewPath = UnixPath.Combine("/var/mobile/Library/SMS/Parts/", string.Format(NumberFormatInfo.InvariantInfo, 
                                                                                                                    "{0:x2}/{1:d2}/{2}-{3}-preview", 
                                                                                                                    item.ThreadId & 0xFF, item.Id & 0xF, item.Id, attach.Index));
                    }
                    break;
            }

            return count;
        }

        /// <summary>
        /// 修改附件记录
        /// </summary>
        /// <param name="attach">附件记录</param>
        /// <returns></returns>
        public int UpdateAttachment(Attachment attach) {
            // A New attachment needs its SmsItem saved first, because message_id is taken from
            // attach.SmsItem.Id.
            int count = 0;
            DataItemState itemState = attach.ItemState;
            switch (itemState) {
                case DataItemState.None:
                    break;
                case DataItemState.Delete:
                    count = this.DeleteAttachment(attach);
                    break;
                case DataItemState.Modify:
                    MsgPiecesTable piece = new MsgPiecesTable(attach);
                    count = this.UpdateTableByDataItem("msg_pieces", attach, piece);
                    break;
                case DataItemState.New:
                    MsgPiecesTable oldPiece = new MsgPiecesTable(attach);
                    // For non-text media, the copy row is inserted first and attach.Id briefly
                    // holds its row id. The main piece is inserted next, so attach.Id and count
                    // end up describing that second insert.
                    if (attach.MediaType != MediaType.Text) {
                        MsgPiecesTable newPiece = new MsgPiecesTable(oldPiece);
                        count = this.UpdateTableByDataItem("msg_pieces", attach, newPiece);
                    }
                    count = this.UpdateTableByDataItem("msg_pieces", attach, oldPiece);
                    break;
            }

            return count;
        }

        /// <summary>
        /// Runs the four statements of ClearAllSqls with no parameters.
        /// </summary>
        public int ClearAll() {
            return helper.ExecuteNonQuery(ClearAllSqls, null);
        }

        #endregion

        #region Delete Methods
        private int DeleteThread(SmsThread thread) {
            SQLiteParameter parameter = new SQLiteParameter("@id", thread.Id);
            return helper.ExecuteNonQuery(DeleteSMSThreadSqls, parameter);
        }

        /// <summary>
        /// Deletes by smsItem.Id; the message's msg_pieces rows stay.
        /// </summary>
        private int DeleteSms(SmsItem smsItem) {
            SQLiteParameter parameter = new SQLiteParameter("@id", smsItem.Id);
            return helper.ExecuteNonQuery(DeleteSMSSqls, parameter);
        }

        /// <summary>
        /// Deletes one msg_pieces row by attachment.Id.
        /// </summary>
        private int DeleteAttachment(Attachment attachment) {
            SQLiteParameter parameter = new SQLiteParameter("@id", attachment.Id);
            return helper.ExecuteNonQuery(DeleteSMSAttachmentSql, parameter);
        }
        #endregion

        #region -- LastInsert Methods
        /// <summary>
        /// The helper returns a long. In an unchecked context, the explicit cast keeps only its low
        /// 32 bits.
        /// </summary>
        private int GetLastInsertRowId() {
            return (int)helper.GetLastInsertRowId();
        }
        #endregion

        #region Select Methods
        /// <summary>
        /// 获取消息条数
        /// </summary>
        /// <returns>消息条数</returns>
        public int GetMsgCount() {
            // Counts every row in message, across all groups.
            return Convert.ToInt32(helper.ExecuteScalar(SmsCountQuerySql));
        }

        /// <summary>
        /// 获取会话条数
        /// </summary>
        /// <returns>msg_group 的行数</returns>
        public int GetThreadCount() {
            return Convert.ToInt32(helper.ExecuteScalar("select count(*) from msg_group"));
        }

        /// <summary>
        /// Both values are bound as parameters, so an address containing quotes is matched as
        /// written.
        /// </summary>
        private IList<GroupMemberTable> QueryGroupMembers(int chatId, string address) {
            SQLiteParameter[] parameters = new SQLiteParameter[]{   new SQLiteParameter("@group_id", chatId),
                                                                    new SQLiteParameter("@address", address)
                                                                };
            return helper.ExecuteDataList<GroupMemberTable>(SMSGroupMemberQuerySql, parameters);
        }

        private IList<DBThreadRecord> QueryThreads() {
            return helper.ExecuteDataList<DBThreadRecord>(SMSThreadsQuerySql);
        }

        private IList<DBSmsRecord> QueryItems() {
            return helper.ExecuteDataList<DBSmsRecord>(SMSItemsQuerySql);
        }

        private IList<DBSmsRecord> QueryItems(int threadId) {
            SQLiteParameter param = new SQLiteParameter("@chat_id", threadId);
            return helper.ExecuteDataList<DBSmsRecord>(SMSThreadItemsQuerySql, param);
        }

        private IList<DBSmsPiecesRecord> QueryMMSAttachments(int messageId) {
            SQLiteParameter param = new SQLiteParameter("@msg_id", messageId);
            return helper.ExecuteDataList<DBSmsPiecesRecord>(SMSMMSAttachmentQuerySql, param);
        }
        #endregion

        /// <summary>
        /// Scalar SQL function "read": returns its argument as an int. Called with no argument, it
        /// returns the value of SMSFlags.SentError, 0x21.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        class read : SQLiteFunction {
            public override object Invoke(object[] args) {
                if (args.Length < 1) {
                    return (int)SMSFlags.SentError;
                }

                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Scalar SQL function "delete_attachment_path": returns its argument as a string, or an
        /// empty string when it has none.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        class delete_attachment_path : SQLiteFunction {
            public override object Invoke(object[] args) {
                if (args.Length < 1) {
                    return string.Empty;
                }

                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// Scalar SQL function that returns true only when the first argument converts to an int
        /// above 0 and the second has non-empty text. (5, "a") gives true, while (0, "a") or (5,
        /// "") give false. A conversion failure, or fewer than two arguments, also gives false.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        class before_delete_attachment_path : SQLiteFunction {
            public override object Invoke(object[] args) {
                bool returnValue = true;
                if (args.Length < 2) {
                    return false;
                }

                try {
                    int id = Convert.ToInt32(args[0]);
                    if (string.IsNullOrEmpty(args[1].ToString()) || id <= 0) {
                        returnValue = false;
                    }
                } catch {
                    returnValue = false;
                }
                return returnValue;
            }
        }

        #region SMS Flags
        /// <summary>
        /// Values of message.flags as the Fill and MessageTable switches map them. None and UnRead
        /// share 0. Sent5 has no case of its own in DBSmsRecord.Fill and reads as SendComplete
        /// through the default.
        /// </summary>
        public enum SMSFlags {
            None = 0,
            UnRead = 0,
            Read = 2,
            Sent = 3,
            Sent5 = 5,
            SentError = 0x21,
            SentError2 = 0x23,
            SentAsText = 0x4003
        }
        #endregion
    }
}
