/*
 * Reads and writes an iOS SMS database that holds two message families side by side: plain SMS/MMS
 * rows (msg_group, group_member, message, msg_pieces) and "Madrid" rows (madrid_chat,
 * madrid_attachment, and message rows with is_madrid=1). On reads, raw SQL results are loaded into
 * the nested DB*Record classes through helper.ExecuteDataList, and each record's Fill copies them
 * into the IOS*Record objects that callers use. On writes, UpdateThread, UpdateMsg and
 * UpdateAttachment switch on ItemState: deletions run fixed statement batches, and inserts or
 * updates build a *Table row object that SqliteHelperHelper writes, after which the new ROWID is
 * copied back into the item. Writes must go thread, then message, then attachment, because
 * MessageTable takes group_id from the thread's Id and the attachment rows and part paths take the
 * message's Id. One SqliteHelper, opened in the constructor, serves every call until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

#pragma warning disable 1591

namespace ZALRELIN.Device.IOS.SMS
{
    internal sealed partial class SMSDB5 : ISMSDB, IDisposable
    {
        private Version iOSVersion;
        /// <summary>
        /// Path of the database file; the constructor opens it and Exists checks it on disk.
        /// </summary>
        private string dbPath;
        /// <summary>
        /// The single connection wrapper used by every query and write in this class; Dispose(true)
        /// releases it.
        /// </summary>
        private SqliteHelper helper;

        private static readonly string[] DeleteMadridThreadSqls = new string[]
        {
            "delete from madrid_chat where ROWID=@id"
        };
        private static readonly string[] DeleteSMSThreadSqls = new string[]
        {
            "delete from msg_group where ROWID=@id",
            "delete from group_member where group_id=@id"
        };
        /// <summary>
        /// Deletes one message row by ROWID; rows in msg_pieces or madrid_attachment are not
        /// touched by this statement.
        /// </summary>
        private static readonly string[] DeleteSMSSqls = new string[]
        {
            "delete from message where ROWID=@id"
        };
        /// <summary>
        /// Used when the owning message is Madrid; DeleteAttachment chooses between this and the
        /// msg_pieces statement.
        /// </summary>
        private static readonly string[] DeleteMadridAttachmentSql = new string[]
        {
            "delete from madrid_attachment where ROWID=@id"
        };
        /// <summary>
        /// Used for attachments of SMS/MMS messages, whose parts live in msg_pieces.
        /// </summary>
        private static readonly string[] DeleteSMSAttachmentSql = new string[]
        {
            "delete from msg_pieces where ROWID=@id"
        };

        /// <summary>
        /// ClearAll runs these with no parameters and empties the thread, member, message and
        /// attachment tables of both families.
        /// </summary>
        private static readonly string[] ClearAllSqls = new string[]
        {
            "delete from madrid_chat",
            "delete from msg_group",
            "delete from group_member",
            "delete from message",
            "delete from madrid_attachment",
            "delete from msg_pieces"
        };
        #region sql
        /// <summary>
        /// Counts every message row, SMS and Madrid alike, because there is no filter.
        /// </summary>
        private const string SmsCountQuerySql = "select count(*) from message";

        /// <summary>
        /// Union of two halves with the same column list. The first half lists each msg_group row.
        /// Its members are joined into a ';'-separated string that serves as both room_name and
        /// number, so GetThreads can key on it. Its stats (count, unread where read=0, max ROWID)
        /// come from non-Madrid messages. The second half lists madrid_chat rows. These are keyed
        /// by room_name or else chat_identifier and matched to messages through
        /// ifnull(madrid_roomname, madrid_handle). Unread Madrid messages are those with
        /// madrid_flags 4097, which equals MadridFlags.Unread (0x1001). UNION also drops rows that
        /// are exact duplicates.
        /// </summary>
        private const string SMSThreadsQuerySql =
            "select chat.ROWID as id, "
              + "handle.address as room_name, "
              + "null as properties, null as participants, null as service_name, null as account_id, null as account_login,"
              + "chat_msg_stat.msgcount as msgcount, "
              + "chat_msg_stat.unread_count as unread_count,"
              + "chat_msg_stat.lastmsgid as lastmsgid, "
              + "chat_msg_stat.text as text, "
              + "chat_msg_stat.subject as subject, "
              + "chat_msg_stat.date as date, "
              + "handle.address as number, "
              + "0 as is_madrid "
              + "from msg_group as chat "
              + "left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on chat.ROWID=handle.group_id "
              + "left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, "
              + "count(case when msg.read = 0 then 1 else NULL end) as unread_count, "
              + "max(msg.ROWID) as lastmsgid, "
              + "msg.text as text, msg.subject as subject, msg.date as date "
              + "from message as msg  where msg.is_madrid=0 "
              + "group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id "
              + "union "
              + "select chat.ROWID as id, "
              + "ifnull(chat.room_name, chat.chat_identifier) as room_name, "
              + "chat.properties as properties, chat.participants as participants, chat.service_name as service_name, chat.account_id as account_id, chat.account_login as account_login,"
              + "chat_msg_stat.msgcount as msgcount, "
              + "chat_msg_stat.unread_count as unread_count,"
              + "chat_msg_stat.lastmsgid as lastmsgid, "
              + "chat_msg_stat.text as text, "
              + "chat_msg_stat.subject as subject, "
              + "chat_msg_stat.date as date, "
              + "null as number, "
              + "1 is_madrid "
              + "from madrid_chat as chat "
              + "left outer join (select ifnull(msg.madrid_roomname,msg.madrid_handle) as chat_id, "
              + "count(msg.ROWID) as msgcount, count(case when (msg.is_madrid != 0 and msg.madrid_flags = 4097) or (msg.is_madrid == 0 and msg.flags = 0) then 1 else NULL end) as unread_count, "
              + "max(msg.ROWID) as lastmsgid , msg.text as text, msg.subject as subject, msg.date as date "
              + "from message as msg  where msg.is_madrid=1 "
              + "group by ifnull(msg.madrid_roomname, msg.madrid_handle)) "
              + "as chat_msg_stat on ifnull(chat.room_name,chat.chat_identifier)=chat_msg_stat.chat_id "
              + "order by date desc, id desc";

        /// <summary>
        /// Returns every message of both kinds with no ORDER BY, so rows arrive in SQLite's scan
        /// order; the column aliases match the DBSmsRecord field names.
        /// </summary>
        private const string SMSItemsQuerySql =
            "select message.ROWID as id, message.subject, message.text, message.date, "
            + "message.madrid_attributedBody as attributedBody,"
            + "message.madrid_attachmentInfo as attachmentInfo, "
            + "message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,"
            + "message.address as number, message.read as is_read, message.flags, message.is_madrid "
            + "from message left outer join "
            + "(select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id "
            ;

        private const string SMSThreadItemsQuerySql =
            "select message.ROWID as id, message.subject, message.text, message.date, "
            + "message.madrid_attributedBody as attributedBody,"
            + "message.madrid_attachmentInfo as attachmentInfo, "
            + "message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,"
            + "message.address as number, message.read as is_read, message.flags, message.is_madrid "
            + "from message left outer join "
            + "(select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id "
            + " where message.is_madrid=0 and message.group_id=@chat_id"
            ;

        /// <summary>
        /// Madrid columns: number falls back to madrid_account when madrid_handle is null, and
        /// is_from_me is 1 exactly when madrid_handle is null.
        /// </summary>
        private const string SMSMadridItemsQuerySql =
            "select message.ROWID as id, message.subject, message.text, message.date, "
            + "message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, "
            + "message.madrid_attributedBody as attributedBody,"
            + "message.madrid_attachmentInfo as attachmentInfo, "
            + "message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,"
            + "ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, "
            + "message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me "
            + "from message ";

        private const string SMSMadridThreadItemsQuerySql =
            "select message.ROWID as id, message.subject, message.text, message.date, "
            + "message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, "
            + "message.madrid_attributedBody as attributedBody,"
            + "message.madrid_attachmentInfo as attachmentInfo, "
            + "message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,"
            + "ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, "
            + "message.madrid_flags as flags, message.is_madrid,  case when madrid_handle is null then 1 else 0 end as is_from_me "
            + "from message "
            + " where message.is_madrid=1 and ifnull(message.madrid_roomname,message.madrid_handle)=@chat_id";

        private const string SMSAttachmentQuerySql =
              "select attachment.ROWID as id, attachment.attachment_guid as guid, "
              + "attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, "
              + "attachment.transfer_state from madrid_attachment as attachment";

        private const string SMSMessageAttachmentQuerySql =
              "select attachment.ROWID as id, attachment.attachment_guid as guid, "
              + "attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, "
              + "attachment.transfer_state from madrid_attachment as attachment"
              + " where attachment.attachment_guid=@msg_id";

        /// <summary>
        /// Only pieces with a non-null content_id are returned, in content_id order; preview rows
        /// written by UpdateAttachment leave content_id unset and so never appear here.
        /// </summary>
        private const string SMSMMSAttachmentQuerySql =
            "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";

        /// <summary>
        /// UpdateThread uses this lookup to avoid inserting a second member row with the same group
        /// and address.
        /// </summary>
        private const string SMSGroupMemberQuerySql =
              "select * from group_member where group_id=@group_id and address=@address";
        #endregion

        /// <summary>
        /// Registers the custom SQLite functions once per type, under the helper's shared lock so
        /// that registration cannot interleave with other SqliteHelper users.
        /// </summary>
        static SMSDB5()
        {
            object syncRoot = SqliteHelper.SyncRoot;
            lock (syncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
            }
        }

        /// <summary>
        /// The connection is opened right away with LogCallbackException, so a bad path fails at
        /// construction rather than at the first query.
        /// </summary>
        public SMSDB5(string dbPath, Version iOSVersion)
        {
            this.iOSVersion = iOSVersion;
            this.dbPath = dbPath;
            this.helper = new SqliteHelper(this.dbPath, SQLiteConnectionFlags.LogCallbackException);
        }

        /// <summary>
        /// The finalizer passes false, so it never touches the managed helper.
        /// </summary>
        ~SMSDB5()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the helper and suppresses finalization, so the finalizer does not run
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases the helper; the null check lets this run even if
        /// construction did not finish.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing && this.helper != null)
            {
                this.helper.Dispose();
            }
        }

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        /// <summary>
        /// Only checks that the file exists on disk; it does not open or validate the database.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(this.dbPath);
            }
        }

        /// <summary>
        /// Turns the union query into threads, merging each SMS group with the Madrid chat that
        /// shares its room name. For example, a Madrid chat "+1555" (id 3) read first becomes a
        /// record with id 3 and empty Ids. When the SMS group "+1555" (id 7) follows, the record
        /// takes id 7 and Ids [7], and ismadrid stays true. Rows whose converted time is
        /// DateTime.MinValue are dropped and never become merge targets. The result is re-sorted
        /// with CompareThread.
        /// </summary>
        public IList<IOSThreadRecord> GetThreads()
        {
            List<IOSThreadRecord> threads = new List<IOSThreadRecord>();
            IList<DBThreadRecord> dbRecords = QueryThreads();
            Dictionary<string, IOSThreadRecord> singleThreads = new Dictionary<string, IOSThreadRecord>();
            foreach (DBThreadRecord dbRecord in dbRecords)
            {
                // A null room name maps to the empty key, so every row without a room name
                // competes for the same slot.
                string key = dbRecord.room_name == null ? string.Empty : dbRecord.room_name;
                IOSThreadRecord existing;
                // A Madrid duplicate only marks the existing record as Madrid and keeps its id,
                // while an SMS duplicate takes over the id; Ids collects SMS group ids only,
                // because GetItems queries each of them against msg_group.
                if (singleThreads.TryGetValue(key, out existing))
                {
                    if (!dbRecord.is_madrid)
                    {
                        existing.id = dbRecord.id;
                        existing.Ids.Add(dbRecord.id);
                    }
                    existing.ismadrid |= dbRecord.is_madrid;
                }
                else
                {
                    IOSThreadRecord record = new IOSThreadRecord();
                    dbRecord.Fill(record);
                    if (record.time != DateTime.MinValue)
                    {
                        threads.Add(record);
                        if (!dbRecord.is_madrid)
                        {
                            record.Ids.Add(dbRecord.id);
                        }
                        // Only single-number threads can be merge targets; a group thread is not
                        // stored, so a later row with the same key starts a new thread.
                        if (record.numbers.Length == 1)
                        {
                            singleThreads.Add(key, record);
                        }
                    }
                }
            }
            // The SQL ORDER BY is not kept; CompareThread decides the final order.
            threads.Sort(CompareThread);
            return threads;
        }

        /// <summary>
        /// Returns every message converted by DBSmsRecord.Fill; chat_id is left unset because no
        /// thread is involved.
        /// </summary>
        public IList<IOSSmsRecord> GetItems()
        {
            List<IOSSmsRecord> items = new List<IOSSmsRecord>();
            IList<DBSmsRecord> dbRecords = QueryItems();
            foreach (DBSmsRecord dbRecord in dbRecords)
            {
                IOSSmsRecord record = new IOSSmsRecord();
                dbRecord.Fill(record);
                items.Add(record);
            }
            return items;
        }

        /// <summary>
        /// Collects a thread's messages: Madrid rows by room name first, then the SMS rows of every
        /// group id in Record.Ids. When Ids is empty, the thread's own Id is added so the SMS loop
        /// runs at least once. Every item's chat_id is set to thread.Id, so rows from a merged SMS
        /// group and Madrid chat all point at the one thread object.
        /// </summary>
        public IList<IOSSmsRecord> GetItems(SmsThread thread)
        {
            // The Ids list is only extended when it exists; an empty list gets thread.Id so that
            // the foreach below has one group to query.
            if (thread.Record.Ids != null && thread.Record.Ids.Count == 0)
            {
                thread.Record.Ids.Add(thread.Id);
            }
            List<IOSSmsRecord> items = new List<IOSSmsRecord>();
            if (thread.IsMadrid)
            {
                // RoomName is matched against ifnull(madrid_roomname, madrid_handle), the same key
                // used when the thread list was built.
                IList<DBSmsRecord> madridRecords = QueryMadridItems(thread.RoomName);
                foreach (DBSmsRecord dbRecord in madridRecords)
                {
                    IOSSmsRecord record = new IOSSmsRecord();
                    dbRecord.Fill(record);
                    record.chat_id = thread.Id;
                    items.Add(record);
                }
            }
            foreach (int threadId in thread.Record.Ids)
            {
                IList<DBSmsRecord> smsRecords = QueryItems(threadId);
                foreach (DBSmsRecord dbRecord in smsRecords)
                {
                    IOSSmsRecord record = new IOSSmsRecord();
                    dbRecord.Fill(record);
                    record.chat_id = thread.Id;
                    items.Add(record);
                }
            }
            // With a single query the SQL order is kept. Results from several queries are interleaved
            // by CompareSmsItem.
            if (thread.Record.Ids.Count > 1 || thread.IsMadrid)
            {
                items.Sort(CompareSmsItem);
            }
            return items;
        }

        /// <summary>
        /// Builds a message's attachment list in three steps. First it unarchives AttachmentInfo
        /// into strings and looks each one up as a madrid_attachment guid. Next it splits the body
        /// text around those files with ConvertAttachments. Last it appends any msg_pieces rows
        /// stored under the message id. Finding at least one piece changes the item's SmsType to
        /// MMS as a side effect.
        /// </summary>
        public IList<IOSAttachmentRecord> GetAttachments(SmsItem smsItem, string smsRootPath, bool useHashFileName)
        {
            byte[] attachmentInfo = smsItem.AttachmentInfo;
            NSUnarchiver unarchiver = new NSUnarchiver(attachmentInfo);
            List<DBAttachmentRecord> dbAttachments = new List<DBAttachmentRecord>();
            foreach (string guid in unarchiver.Strings)
            {
                IList<DBAttachmentRecord> found = QueryAttachments(guid);
                // A null result from the lookup is skipped rather than added.
                if (found != null)
                {
                    dbAttachments.AddRange(found);
                }
            }
            // Attachment order follows the order of the guids in attachmentInfo, and
            // ConvertAttachments pairs each U+FFFC in the body with the next entry.
            IList<IOSAttachmentRecord> records = ConvertAttachments(smsItem, smsRootPath, useHashFileName, dbAttachments);
            IList<DBSmsPiecesRecord> pieces = QueryMMSAttachments(smsItem.Id);
            if (pieces != null && pieces.Count > 0)
            {
                smsItem.SmsType = SmsType.MMS;
                foreach (DBSmsPiecesRecord piece in pieces)
                {
                    IOSAttachmentRecord record = new IOSAttachmentRecord();
                    piece.Fill(smsItem, record, smsRootPath);
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// Lists every non-empty filename in madrid_attachment. A failure while reading is logged
        /// and not thrown, so the caller gets the names read before the error, which can be an
        /// empty list.
        /// </summary>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            List<string> fileNames = new List<string>();
            try
            {
                string sql = "select filename from madrid_attachment";
                using (SQLiteDataReader reader = this.helper.ExecuteReader(sql, new SQLiteParameter[0]))
                {
                    while (reader.Read())
                    {
                        string fileName = reader.IsDBNull(0) ? null : reader.GetString(0);
                        if (string.IsNullOrEmpty(fileName))
                        {
                            continue;
                        }
                        fileNames.Add(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return fileNames;
        }

        public long GetTotalAttachmentSize()
        {
            return 0L;
        }

        private IList<IOSAttachmentRecord> ConvertAttachments(SmsItem smsItem, string smsRootPath, bool useHashFileName, IList<DBAttachmentRecord> attachmentRecords)
        {
            List<IOSAttachmentRecord> records = new List<IOSAttachmentRecord>();
            if (smsItem.Body != null && attachmentRecords != null && attachmentRecords.Count > 0)
            {
                int attachmentIndex = 0;
                StringBuilder textPart = new StringBuilder();
                foreach (char c in smsItem.Body)
                {
                    if (c == '\uFFFC')
                    {
                        // Text seen before the placeholder is emitted first so records keep the
                        // order of the body.
                        if (textPart.Length > 0)
                        {
                            IOSAttachmentRecord textRecord = new IOSAttachmentRecord();
                            DBAttachmentRecord textAttachment = new DBAttachmentRecord(textPart.ToString());
                            textAttachment.Fill(smsItem, textRecord, smsRootPath, useHashFileName);
                            records.Add(textRecord);
                            // Clears the buffer so the next text segment starts empty.
                            textPart.Remove(0, textPart.Length);
                        }
                        // Guards against more placeholders than attachments; the index still
                        // advances below, so later placeholders stay aligned with their positions.
                        if (attachmentRecords.Count - 1 >= attachmentIndex)
                        {
                            IOSAttachmentRecord fileRecord = new IOSAttachmentRecord();
                            attachmentRecords[attachmentIndex].Fill(smsItem, fileRecord, smsRootPath, useHashFileName);
                            records.Add(fileRecord);
                        }
                        attachmentIndex++;
                    }
                    else
                    {
                        textPart.Append(c);
                    }
                }
                // Text after the last placeholder, or a body with no placeholder at all, becomes a
                // final text record.
                if (textPart.Length > 0)
                {
                    IOSAttachmentRecord textRecord = new IOSAttachmentRecord();
                    DBAttachmentRecord textAttachment = new DBAttachmentRecord(textPart.ToString());
                    textAttachment.Fill(smsItem, textRecord, smsRootPath, useHashFileName);
                    records.Add(textRecord);
                }
            }
            return records;
        }

        /// <summary>
        /// Writes a row according to the item's state. For inserts it copies the new ROWID into
        /// dataItem.Id, which later rows (messages, paths, pieces) read. This relies on no other
        /// insert running on the helper between the write and the GetLastInsertRowId call.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object dataObj)
        {
            int result = SqliteHelperHelper.UpdateTableByDataItem(this.helper, tableName, dataItem.ItemState, dataObj);
            if (dataItem.ItemState == DataItemState.Added)
            {
                dataItem.Id = GetLastInsertRowId();
            }
            return result;
        }

        /// <summary>
        /// Deleted threads go to DeleteThread. Modified threads rewrite their madrid_chat or
        /// msg_group row, chosen by IsMadrid. Added threads insert into madrid_chat, msg_group or
        /// both, depending on SmsType. With SmsType.All both rows are inserted, and thread.Id ends
        /// as the msg_group ROWID because that branch runs second. The returned count is only that
        /// of the last write.
        /// </summary>
        public int UpdateThread(SmsThread thread)
        {
            int result = 0;
            switch (thread.ItemState)
            {
                case DataItemState.Deleted:
                    return DeleteThread(thread);
                case DataItemState.Modified:
                    // Refreshes the thread's numbers from its messages before a row object is
                    // built from them.
                    thread.AddAllSmsNumbers();
                    if (thread.IsMadrid)
                    {
                        ChatTable chat = new ChatTable(thread);
                        result = UpdateTableByDataItem("madrid_chat", thread, chat);
                    }
                    else
                    {
                        GroupTable group = new GroupTable(thread);
                        result = UpdateTableByDataItem("msg_group", thread, group);
                    }
                    break;
                case DataItemState.Added:
                    {
                        thread.AddAllSmsNumbers();
                        SmsType smsType = thread.SmsType;
                        // Previously loaded ids refer to old rows; the new ROWIDs are added as
                        // each row is inserted.
                        thread.Record.Ids.Clear();
                        if (smsType == SmsType.Madrid || smsType == SmsType.All)
                        {
                            ChatTable chat = new ChatTable(thread);
                            // Called directly rather than through UpdateTableByDataItem; the new
                            // ROWID is read on the next line and written to thread.Id, Ids and the
                            // Madrid items.
                            result = SqliteHelperHelper.UpdateTableByDataItem(this.helper, "madrid_chat", thread.ItemState, chat);
                            int chatId = GetLastInsertRowId();
                            thread.Id = chatId;
                            thread.Record.Ids.Add(chatId);
                            // Points each Madrid item at the new chat so later message writes use
                            // the right thread id; SMS and MMS items are pointed at the group in
                            // the next branch.
                            foreach (SmsItem item in thread.Items)
                            {
                                if (item.SmsType == SmsType.Madrid)
                                {
                                    item.ThreadId = chatId;
                                }
                            }
                        }
                        if (smsType == SmsType.SMS || smsType == SmsType.MMS || smsType == SmsType.All)
                        {
                            GroupTable group = new GroupTable(thread);
                            result = SqliteHelperHelper.UpdateTableByDataItem(this.helper, "msg_group", thread.ItemState, group);
                            int groupId = GetLastInsertRowId();
                            thread.Id = groupId;
                            thread.Record.Ids.Add(groupId);
                            foreach (SmsItem item in thread.Items)
                            {
                                if (item.SmsType == SmsType.SMS || item.SmsType == SmsType.MMS)
                                {
                                    item.ThreadId = groupId;
                                }
                            }
                            // One member object is reused for every number: an existing row found
                            // by the lookup replaces it, and otherwise its fields are reset and it
                            // is inserted with the device's two-letter region as country.
                            GroupMemberTable member = new GroupMemberTable();
                            foreach (string number in thread.Numbers)
                            {
                                IList<GroupMemberTable> members = QueryGroupMembers(groupId, number);
                                if (members != null && members.Count > 0)
                                {
                                    member = members[0];
                                }
                                else
                                {
                                    member.ROWID = 0;
                                    member.group_id = groupId;
                                    member.address = number;
                                    member.country = thread.Owner.Device.DeviceInfo.TwoLetterRegionName;
                                    // The new ROWID is read back only when the insert reported
                                    // affected rows.
                                    if (SqliteHelperHelper.UpdateTableByDataItem(this.helper, "group_member", DataItemState.Added, member) > 0)
                                    {
                                        member.ROWID = GetLastInsertRowId();
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Deleted messages go to DeleteSms; Modified and Added messages are written as
        /// MessageTable rows. For an added SMS/MMS message, each attachment gets a path under the
        /// Parts directory built from the new ids. For example, ThreadId 300, Id 27, Index 0 and
        /// extension "jpg" give 300&amp;255=44, written "2c", and 27&amp;15=11. That yields
        /// ".../2c/11/27-0.jpg" with preview ".../2c/11/27-0-preview". The paths need item.Id set
        /// by the insert and ThreadId set by UpdateThread.
        /// </summary>
        public int UpdateMsg(SmsItem item)
        {
            int result = 0;
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    return DeleteSms(item);
                case DataItemState.Modified:
                    {
                        MessageTable message = new MessageTable(item);
                        result = UpdateTableByDataItem("message", item, message);
                        break;
                    }
                case DataItemState.Added:
                    {
                        MessageTable message = new MessageTable(item);
                        result = UpdateTableByDataItem("message", item, message);
                        // MessageTable's constructor can switch SmsType to Madrid on a device
                        // without telephony, so this test sees the updated type.
                        if (item.SmsType != SmsType.Madrid)
                        {
                            foreach (Attachment attach in item.Attachments)
                            {
                                attach.Path = UnixPath.Combine("/var/mobile/Library/SMS/Parts/",
                                    string.Format(NumberFormatInfo.InvariantInfo, "{0:x2}/{1:d2}/{2}-{3}.{4}",
                                        item.ThreadId & 255, item.Id & 15, item.Id, attach.Index, attach.Extension));
                                attach.Record.previewPath = UnixPath.Combine("/var/mobile/Library/SMS/Parts/",
                                    string.Format(NumberFormatInfo.InvariantInfo, "{0:x2}/{1:d2}/{2}-{3}-preview",
                                        item.ThreadId & 255, item.Id & 15, item.Id, attach.Index));
                            }
                        }
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Writes an attachment to madrid_attachment or msg_pieces, chosen by the owning message's
        /// type. A Madrid text attachment writes nothing and reports 1, because MessageTable
        /// already places its text in the message body. An SMS/MMS non-text attachment first
        /// inserts a preview piece and then the real piece; attach.Id ends as the ROWID of the
        /// second insert, and the result is that insert's count.
        /// </summary>
        public int UpdateAttachment(Attachment attach)
        {
            int result = 0;
            switch (attach.ItemState)
            {
                case DataItemState.Deleted:
                    return DeleteAttachment(attach);
                case DataItemState.Modified:
                    // The table is chosen by the message type, so an attachment must not change
                    // message family after it has been inserted.
                    if (attach.SmsItem.SmsType == SmsType.Madrid)
                    {
                        AttachmentTable attachment = new AttachmentTable(attach);
                        result = UpdateTableByDataItem("madrid_attachment", attach, attachment);
                    }
                    else
                    {
                        MsgPiecesTable piece = new MsgPiecesTable(attach);
                        result = UpdateTableByDataItem("msg_pieces", attach, piece);
                    }
                    break;
                case DataItemState.Added:
                    if (attach.SmsItem.SmsType == SmsType.Madrid)
                    {
                        if (attach.MediaType != MediaType.Text)
                        {
                            AttachmentTable attachment = new AttachmentTable(attach);
                            result = UpdateTableByDataItem("madrid_attachment", attach, attachment);
                        }
                        else
                        {
                            result = 1;
                        }
                    }
                    else
                    {
                        MsgPiecesTable piece = new MsgPiecesTable(attach);
                        if (attach.MediaType != MediaType.Text)
                        {
                            // The preview row is built from the real piece before that piece is
                            // written, so it copies the message and part ids but not a ROWID.
                            MsgPiecesTable preview = new MsgPiecesTable(piece);
                            result = UpdateTableByDataItem("msg_pieces", attach, preview);
                        }
                        result = UpdateTableByDataItem("msg_pieces", attach, piece);
                    }
                    break;
            }
            return result;
        }

        public int ClearAll()
        {
            // Returns the count reported by the batch over all six delete statements.
            return this.helper.ExecuteNonQuery(ClearAllSqls, (SQLiteParameter[])null);
        }

        /// <summary>
        /// Uses the Madrid or SMS batch according to IsMadrid; thread.Id must be the ROWID of the
        /// table that IsMadrid selects.
        /// </summary>
        private int DeleteThread(SmsThread thread)
        {
            if (thread.IsMadrid)
            {
                return this.helper.ExecuteNonQuery(DeleteMadridThreadSqls, new SQLiteParameter[] { new SQLiteParameter("@id", thread.Id) });
            }
            return this.helper.ExecuteNonQuery(DeleteSMSThreadSqls, new SQLiteParameter[] { new SQLiteParameter("@id", thread.Id) });
        }

        private int DeleteSms(SmsItem smsItem)
        {
            return this.helper.ExecuteNonQuery(DeleteSMSSqls, new SQLiteParameter[] { new SQLiteParameter("@id", smsItem.Id) });
        }

        /// <summary>
        /// Chooses the table from the owning message's type, the same rule UpdateAttachment uses
        /// when inserting.
        /// </summary>
        private int DeleteAttachment(Attachment attachment)
        {
            if (attachment.SmsItem.SmsType == SmsType.Madrid)
            {
                return this.helper.ExecuteNonQuery(DeleteMadridAttachmentSql, new SQLiteParameter[] { new SQLiteParameter("@id", attachment.Id) });
            }
            return this.helper.ExecuteNonQuery(DeleteSMSAttachmentSql, new SQLiteParameter[] { new SQLiteParameter("@id", attachment.Id) });
        }

        /// <summary>
        /// The helper's long ROWID is cast to int; in an unchecked context a value above
        /// int.MaxValue keeps only its low 32 bits.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }

        /// <summary>
        /// Convert.ToInt32 turns the scalar from count(*) into an int.
        /// </summary>
        public int GetMsgCount()
        {
            return Convert.ToInt32(this.helper.ExecuteScalar(SmsCountQuerySql));
        }

        /// <summary>
        /// Matches on both group and address, so the same number in another group is not reused.
        /// </summary>
        private IList<GroupMemberTable> QueryGroupMembers(int chatId, string address)
        {
            return this.helper.ExecuteDataList<GroupMemberTable>(SMSGroupMemberQuerySql, new SQLiteParameter[]
            {
                new SQLiteParameter("@group_id", chatId),
                new SQLiteParameter("@address", address)
            });
        }

        private IList<DBThreadRecord> QueryThreads()
        {
            return this.helper.ExecuteDataList<DBThreadRecord>(SMSThreadsQuerySql);
        }

        /// <summary>
        /// The parameter is a room name or handle string, not a numeric ROWID.
        /// </summary>
        private IList<DBSmsRecord> QueryMadridItems(string threadId)
        {
            return this.helper.ExecuteDataList<DBSmsRecord>(SMSMadridThreadItemsQuerySql, new SQLiteParameter[] { new SQLiteParameter("@chat_id", threadId) });
        }

        private IList<DBSmsRecord> QueryItems()
        {
            return this.helper.ExecuteDataList<DBSmsRecord>(SMSItemsQuerySql);
        }

        /// <summary>
        /// Binds a msg_group ROWID; GetItems calls it once for each id in a thread's Ids.
        /// </summary>
        private IList<DBSmsRecord> QueryItems(int threadId)
        {
            return this.helper.ExecuteDataList<DBSmsRecord>(SMSThreadItemsQuerySql, new SQLiteParameter[] { new SQLiteParameter("@chat_id", threadId) });
        }

        /// <summary>
        /// The argument is an attachment guid string from attachmentInfo, not a message ROWID.
        /// </summary>
        private IList<DBAttachmentRecord> QueryAttachments(string msgItemId)
        {
            return this.helper.ExecuteDataList<DBAttachmentRecord>(SMSMessageAttachmentQuerySql, new SQLiteParameter[] { new SQLiteParameter("@msg_id", msgItemId) });
        }

        /// <summary>
        /// Binds the message ROWID, which matches msg_pieces.message_id.
        /// </summary>
        private IList<DBSmsPiecesRecord> QueryMMSAttachments(int messageId)
        {
            return this.helper.ExecuteDataList<DBSmsPiecesRecord>(SMSMMSAttachmentQuerySql, new SQLiteParameter[] { new SQLiteParameter("@msg_id", messageId) });
        }

    #region db record class
        /// <summary>
        /// Row shape of SMSThreadsQuerySql; the field names equal the query's column aliases, and
        /// the query's service_name column has no field here.
        /// </summary>
        internal class DBThreadRecord
        {
            [Obfuscation(Exclude = true)]
            public int id;
            [Obfuscation(Exclude = true)]
            public int msgcount;
            [Obfuscation(Exclude = true)]
            public int unread_count;
            [Obfuscation(Exclude = true)]
            public int lastmsgid;
            [Obfuscation(Exclude = true)]
            public string number; //number只有sms thread中才有
            [Obfuscation(Exclude = true)]
            public string text; // last message`s text
            [Obfuscation(Exclude = true)]
            public bool is_madrid;
            [Obfuscation(Exclude = true)]
            public long date;

            [Obfuscation(Exclude = true)]
            public string room_name;
            [Obfuscation(Exclude = true)]
            public byte[] participants;
            [Obfuscation(Exclude = true)]
            public byte[] properties;
            [Obfuscation(Exclude = true)]
            public string account_id;
            [Obfuscation(Exclude = true)]
            public string account_login;

            public DBThreadRecord()
            {
            }
            /// <summary>
            /// Copies one thread row into the record. Dates are seconds since 2001 for Madrid rows
            /// and since 1970 for SMS rows. Numbers come from the ';'-joined member list, for
            /// example "111;222" gives two numbers. Failing that, a Madrid row with a room name
            /// uses its participants plist array. Otherwise the room name alone is used. When date
            /// is 0, the CKPlaceholderTimeSince1970Property stored in properties (default 0)
            /// supplies the time.
            /// </summary>
            public void Fill(IOSThreadRecord record)
            {
                record.id = this.id;
                record.msgcount = this.msgcount;
                record.unreadcount = this.unread_count;
                record.snippet = this.text;
                record.ismadrid = this.is_madrid;
                if (this.is_madrid)
                {
                    record.time = DateTimeUtils.DateTimeFrom2001((double)this.date);
                }
                else
                {
                    record.time = DateTimeUtils.DateTimeFrom1970((double)this.date);
                }
                // A thread counts as read only when its unread count is exactly zero.
                record.read = this.unread_count == 0;
                record.roomName = this.room_name;
                record.accountId = this.account_id;
                record.accountLogin = this.account_login;
                //priority number>participants
                if (!string.IsNullOrEmpty(this.number))
                {
                    record.numbers = this.number.Split(';');
                }
                else if (!string.IsNullOrEmpty(this.room_name) && this.participants != null)
                {
                    var parts = NSPropertyList.FromData(this.participants);
                    if (parts != null && parts.ContectType == NSDataType.Array)
                    {
                        record.numbers = new string[parts.ContentArray.Count];
                        int index = 0;
                        foreach (object part in parts.ContentArray)
                        {
                            record.numbers[index] = Convert.ToString(part);
                            index++;
                        }
                    }
                }
                else
                {
                    record.numbers = new string[] { record.roomName };
                }

                if (this.properties != null)
                {
                    var props = NSPropertyList.FromData(this.properties);
                    if (props.ContectType == NSDataType.Dict)
                    {
                        double PlaceholderTimeSince1970 = props.ContentDict.TryGetValue("CKPlaceholderTimeSince1970Property", 0d);
                        // A chat with no messages has no date from the stats join, so the
                        // placeholder time written by ChatTable is used instead.
                        if (this.date == 0)
                        {
                            record.time = DateTimeUtils.DateTimeFrom1970(PlaceholderTimeSince1970);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Row shape shared by the SMS and Madrid item queries; date_read and date_delivered are
        /// only selected by the Madrid queries.
        /// </summary>
        internal class DBSmsRecord
        {
            [Obfuscation(Exclude = true)]
            public int id;
            [Obfuscation(Exclude = true)]
            public string subject;
            [Obfuscation(Exclude = true)]
            public string text;
            [Obfuscation(Exclude = true)]
            public string number;
            [Obfuscation(Exclude = true)]
            public string account;
            [Obfuscation(Exclude = true)]
            public string service;
            [Obfuscation(Exclude = true)]
            public long date;
            [Obfuscation(Exclude = true)]
            public long date_read;
            [Obfuscation(Exclude = true)]
            public long date_delivered;
            [Obfuscation(Exclude = true)]
            public bool is_read;
            [Obfuscation(Exclude = true)]
            public bool is_madrid;
            [Obfuscation(Exclude = true)]
            public int error;
            [Obfuscation(Exclude = true)]
            public int flags;
            [Obfuscation(Exclude = true)]
            public byte[] attachmentInfo;
            [Obfuscation(Exclude = true)]
            public byte[] attributedBody;

            public DBSmsRecord()
            {
            }

            /// <summary>
            /// Copies one message row into the record and derives its state. Dates use the 2001
            /// epoch for Madrid rows and the 1970 epoch for SMS rows, the same units MessageTable
            /// writes. The flags column is read with the Madrid or SMS flag set. Any unlisted
            /// value, such as MadridFlags.SentLink2 or SMSFlags.Sent5, is treated as sent. is_read
            /// is kept for sent messages but replaced for Madrid read and unread flags.
            /// </summary>
            public void Fill(IOSSmsRecord record)
            {
                record.id = this.id;
                record.subject = this.subject;
                record.text = this.text;
                record.number = this.number;
                record.read = this.is_read;
                record.error = this.error;
                record.attributedBody = this.attributedBody;
                record.attachmentInfo = this.attachmentInfo;
                if (this.is_madrid)
                {
                    record.readTime = DateTimeUtils.DateTimeFrom2001((double)this.date_read);
                    record.deliveredTime = DateTimeUtils.DateTimeFrom2001((double)this.date_delivered);
                    record.time = DateTimeUtils.DateTimeFrom2001((double)this.date);
                }
                else
                {
                    record.readTime = DateTimeUtils.DateTimeFrom1970((double)this.date_read);
                    record.deliveredTime = DateTimeUtils.DateTimeFrom1970((double)this.date_delivered);

                    record.time = DateTimeUtils.DateTimeFrom1970((double)this.date);
                }
                if (this.is_madrid)
                {
                    MadridFlags flags = (MadridFlags)this.flags;
                    switch (flags)
                    {
                        case MadridFlags.Read:
                        case MadridFlags.ReadLink:
                            record.sendstate = SmsSendState.Receive;
                            record.read = true;
                            break;
                        case MadridFlags.Unread:
                        case MadridFlags.UnreadLink:
                            record.sendstate = SmsSendState.Receive;
                            record.read = false;
                            break;
                        case MadridFlags.Sent:
                        case MadridFlags.Sent2:
                        case MadridFlags.Sent3:
                        case MadridFlags.SentLink:
                            record.sendstate = SmsSendState.Send;
                            break;
                        case MadridFlags.SentError:
                        case MadridFlags.SentLinkError:
                            record.sendstate = SmsSendState.SendFailed;
                            break;
                        default:
                            record.sendstate = SmsSendState.Send;
                            break;
                    }
                }
                else
                {
                    // SMSFlags.None and UnRead are both 0, so case None covers unread received
                    // messages.
                    SMSFlags flags = (SMSFlags)this.flags;
                    switch (flags)
                    {
                        case SMSFlags.None:
                            record.sendstate = SmsSendState.Receive; record.read = false;
                            break;
                        case SMSFlags.Read:
                            record.sendstate = SmsSendState.Receive; record.read = true;
                            break;
                        case SMSFlags.Sent:
                        case SMSFlags.SentAsText:
                            record.sendstate = SmsSendState.Send;
                            break;
                        case SMSFlags.SentError:
                        case SMSFlags.SentError2:
                            record.sendstate = SmsSendState.SendFailed;
                            break;
                        default:
                            record.sendstate = SmsSendState.Send;
                            break;
                    }
                }

                // Only "Madrid" and "iMessage" select the Madrid type; "SMS", null and any other
                // service fall to plain SMS.
                switch (this.service)
                {
                    case "SMS": record.smstype = SmsType.SMS; break;
                    case "Madrid":
                    case "iMessage": record.smstype = SmsType.Madrid; break;
                    default: record.smstype = SmsType.SMS; break;
                }
            }
        }
        
        internal partial class DBSmsPiecesRecord
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public byte[] data;
            [Obfuscation(Exclude = true)]
            public int part_id;
            [Obfuscation(Exclude = true)]
            public int preview_part;
            [Obfuscation(Exclude = true)]
            public int height;
            [Obfuscation(Exclude = true)]
            public int version;
            [Obfuscation(Exclude = true)]
            public int flags;
            [Obfuscation(Exclude = true)]
            public string content_type;
            [Obfuscation(Exclude = true)]
            public int content_id;
            [Obfuscation(Exclude = true)]
            public string content_loc;
            [Obfuscation(Exclude = true)]
            public byte[] headers;

            public DBSmsPiecesRecord()
            {
            }
        }

        /// <summary>
        /// Builds the madrid_chat row for a thread, with side effects on the thread. On a device
        /// without telephony it forces the thread to Madrid. It writes the resolved account id and
        /// login back to the record. It can also generate a room name. A thread with several
        /// numbers gets style 43, a "+"-prefixed upper-case guid and a room name. A thread with one
        /// number gets style 45, a "-"-prefixed guid, and uses that number as its chat identifier.
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal class ChatTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            
            [Obfuscation(Exclude = true)]
            public int style;

            [Obfuscation(Exclude = true)]
            public int state;

            [Obfuscation(Exclude = true)]
            public string account_id;

            [Obfuscation(Exclude = true)]
            public byte[] properties;

            [Obfuscation(Exclude = true)]
            public string chat_identifier;

            [Obfuscation(Exclude = true)]
            public string service_name;

            [Obfuscation(Exclude = true)]
            public string guid;
            [Obfuscation(Exclude = true)]
            public string room_name;
            [Obfuscation(Exclude = true)]
            public string account_login;
            [Obfuscation(Exclude = true)]
            public byte[] participants;

            public ChatTable(SmsThread thread)
            {
                IOSThreadRecord record = thread.Record;
                this.ROWID = record.id;
                this.state = 3;
                bool madrid = thread.IsMadrid;
                IOSDeviceInfo info = thread.Owner.Device.DeviceInfo;
                if (!info.TelephonyCapability)
                {
                    thread.IsMadrid = true;
                    madrid = true;
                }
                if (madrid)
                {
                    this.service_name = "Madrid";
                }
                thread.Record.accountId = this.account_id = thread.Owner.CheckAddAccount(record.accountLogin, madrid);
                thread.Record.accountLogin = this.account_login = thread.Owner.CheckAddAccountLogin(this.account_login, madrid);
                if (record.numbers !=null && record.numbers.Length > 1)
                {
                    this.style = 43;
                    if (String.IsNullOrEmpty(record.roomName))
                    {
                        // Makes a room name from 8 random bytes read as a ulong, formatted with at
                        // least 17 digits and cut to 21 characters. For example, key
                        // 12345678901234567890 gives "chat12345678901234567890", cut to
                        // "chat12345678901234567". The d17 padding guarantees at least 21
                        // characters, so Substring cannot fail.
                        byte[] buffer = new byte[8];
                        Random random = new Random(Guid.NewGuid().GetHashCode());
                        random.NextBytes(buffer);
                        ulong key = BitConverter.ToUInt64(buffer, 0);

                        record.roomName = string.Format(CultureInfo.InvariantCulture.NumberFormat, @"chat{0:d17}", key).Substring(0, 21);
                    }
                    this.chat_identifier = record.roomName;
                    this.room_name = record.roomName;
                    this.guid = string.Format("+{0}", record.roomName).ToUpper();
                    // The placeholder time is what DBThreadRecord.Fill falls back to when the chat
                    // has no message dates.
                    if (thread.Time != default(DateTime))
                    {
                        var dict = new NSDictionary();
                        dict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                        this.properties = PListHelper.ToPlist( dict);
                    }
                }
                else if (record.numbers.Length == 1)
                {
                    this.style = 45;
                    string number = record.numbers[0];
                    this.chat_identifier = number;
                    record.chatId = this.chat_identifier;
                    this.guid = string.Format("-{0}", number.ToUpper());
                    
                    var dict = new NSDictionary();
                    var dict2 = new NSDictionary();
                    
                    // The inner dictionary maps the chat's service name to its account id.
                    dict.Add("CKChatPreviousAccountsDictionaryKey", dict2);
                    if (thread.Time != default(DateTime))
                    {
                        dict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                    }
                    dict2.Add(this.service_name, this.account_id);
                    this.properties = PListHelper.ToPlist(dict);
                }
                else if (thread.Time != default(DateTime))
                {
                    var dict = new NSDictionary();
                    dict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                    this.properties = PListHelper.ToPlist(dict);
                }
                // Participants are stored as a plist array of every number; DBThreadRecord.Fill
                // reads them back when no member list is present.
                if (record.numbers != null)
                {
                    var list = new NSArray();
                    list.AddRange(record.numbers);
                    this.participants = PListHelper.ToPlist(list);
                }
            }
        }

        /// <summary>
        /// Builds the msg_group row for a thread: type 1 for more than one number, newest_message
        /// taken from the Id of the last item in thread.Items, the record's unread count, and a
        /// hash of the numbers.
        /// </summary>
        [XmlRoot("msg_group")]
        internal class GroupTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public int type;
            [Obfuscation(Exclude = true)]
            public int newest_message;
            [Obfuscation(Exclude = true)]
            public int unread_count;
            [Obfuscation(Exclude = true)]
            public int hash;
            public GroupTable(SmsThread thread)
            {
                IOSThreadRecord record = thread.Record;
                this.ROWID = record.id;
                type = 0;
                if (record.numbers != null && record.numbers.Length > 1)
                {
                    this.type = 1;
                }
                if (thread.Items.Count > 0)
                {
                    this.newest_message = thread.Items[thread.Items.Count - 1].Id;
                }
                this.unread_count = (int)record.unreadcount;
                this.hash = CalcNumbersHash(record.numbers);
            }
            /// <summary>
            /// Concatenates the last four characters of each number, or the whole number if
            /// shorter, and hashes the UTF-8 bytes. For example, ["+15551234", "999"] gives
            /// "1234999". A null or empty array gives 0.
            /// </summary>
            private int CalcNumbersHash(string[] phonenums)
            {
                if (null != phonenums && phonenums.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string num in phonenums)
                    {
                        if (num.Length > 4)
                        {
                            sb.Append(num.Substring(num.Length - 4));
                        }
                        else
                        {
                            sb.Append(num);
                        }
                    }

                    return CalcHash(Encoding.UTF8.GetBytes(sb.ToString()));
                }

                return 0;
            }

            /// <summary>
            /// Starts from a fixed seed and, for each byte, XORs it in and multiplies by a fixed
            /// constant in 64-bit arithmetic. The low 32 bits of the result are returned, and an
            /// empty or null input gives 0.
            /// </summary>
            private int CalcHash(byte[] bt)
            {
                if (null != bt && bt.Length > 0)
                {

                    long l = 0;
                    long h = -2128831035;
                    int i = 0;
                    for (i = 0; i < bt.Length; i++)
                    {
                        l = 16777619 * (h ^ bt[i]);
                        h = l;
                    }

                    return (int)h;
                }

                return 0;
            }
        }

        /// <summary>
        /// Builds a madrid_attachment row. Dates become whole seconds since 2001. The UTI comes
        /// from the MIME type, or from the extension when there is none. transfer_state is fixed at
        /// 5 and message_id at -1. is_incoming is true when the owning message was received.
        /// </summary>
        [XmlRoot("madrid_attachment")]
        internal class AttachmentTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public string attachment_guid;
            [Obfuscation(Exclude = true)]
            public long created_date;
            [Obfuscation(Exclude = true)]
            public long start_date;
            [Obfuscation(Exclude = true)]
            public string filename;
            [Obfuscation(Exclude = true)]
            public string uti_type;
            [Obfuscation(Exclude = true)]
            public string mime_type;
            [Obfuscation(Exclude = true)]
            public int transfer_state;
            [Obfuscation(Exclude = true)]
            public bool is_incoming;
            [Obfuscation(Exclude = true)]
            public int message_id;//used mms

            public AttachmentTable(Attachment attach)
            {
                IOSAttachmentRecord record = attach.Record;
                this.ROWID = record.id;
                this.attachment_guid = record.guid;
                this.created_date = (long)DateTimeUtils.ToEpoch2001(record.createTime);
                this.start_date = (long)DateTimeUtils.ToEpoch2001(record.modifiedTime);
                this.filename = record.path;
                if (!string.IsNullOrEmpty(record.mimeType))
                {
                    this.uti_type = MimeTypes.UTIByMimeType(record.mimeType);
                }
                else if (!string.IsNullOrEmpty(record.extension))
                {
                    this.uti_type = MimeTypes.UTIByExtension(record.extension);
                }
                this.mime_type = record.mimeType;
                this.transfer_state = 5;
                this.is_incoming = attach.SmsItem.SendState == SmsSendState.Receive;
                this.message_id = -1;
            }
        }

        /// <summary>
        /// Row shape for msg_pieces, used both for real parts and for preview rows.
        /// </summary>
        [XmlRoot("msg_pieces")]
        internal class MsgPiecesTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public int message_id;
            [Obfuscation(Exclude = true)]
            public byte[] data;
            [Obfuscation(Exclude = true)]
            public int part_id;
            [Obfuscation(Exclude = true)]
            public int preview_part;
            [Obfuscation(Exclude = true)]
            public string content_type;
            [Obfuscation(Exclude = true)]
            public int height;
            [Obfuscation(Exclude = true)]
            public int version;
            [Obfuscation(Exclude = true)]
            public int flags;
            [Obfuscation(Exclude = true)]
            public string content_id;
            [Obfuscation(Exclude = true)]
            public string content_loc;
            [Obfuscation(Exclude = true)]
            public byte[] headers;

            /// <summary>
            /// Builds a preview row for a piece: same message and part, preview_part pointing at
            /// the original part, empty content type, and no ROWID, data or content_id.
            /// </summary>
            public MsgPiecesTable(MsgPiecesTable piece)
            {
                this.message_id = piece.message_id;
                this.part_id = piece.part_id;
                this.preview_part = piece.part_id;
                this.content_type = string.Empty;
                this.version = 1;
            }

            /// <summary>
            /// Maps an attachment to a part row. Index 0 gives part_id 0 and content_id "1"; a
            /// negative index leaves part_id 0 and content_id null. A null content_id keeps the row
            /// out of SMSMMSAttachmentQuerySql. Text parts, and parts with no MIME type, get flags
            /// 4 and carry their text as UTF-8 data.
            /// </summary>
            public MsgPiecesTable(Attachment attach)
            {
                IOSAttachmentRecord record = attach.Record;
                this.ROWID = record.id;
                this.message_id = attach.SmsItem.Id;
                this.content_loc = record.fileName;
                content_type = attach.MimeType;
                int index = attach.Index;
                if (index >= 0)
                {
                    this.part_id = index;
                    this.content_id = (index + 1).ToString();
                }
                if (string.IsNullOrEmpty(attach.MimeType)
                    || attach.MediaType == MediaType.Text)
                {
                    this.flags = 4;
                    if (!string.IsNullOrEmpty(record.text))
                    {
                        this.data = Encoding.UTF8.GetBytes(record.text);
                    }
                }
                this.version = 1;
                this.preview_part = -1;
            }
        }
        
        /// <summary>
        /// Row shape for group_member, used both for lookup results and for inserts in
        /// UpdateThread.
        /// </summary>
        [XmlRoot("group_member")]
        internal class GroupMemberTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public int group_id;
            [Obfuscation(Exclude = true)]
            public string address;
            [Obfuscation(Exclude = true)]
            public string country;
            public GroupMemberTable()
            {
            }
        }

        /// <summary>
        /// Builds a message row, changing the item and record on the way. Without telephony the
        /// item is forced to Madrid. A Madrid row gets a new upper-case guid when it has none, and
        /// a missing read or delivered time is filled with the message time. Madrid dates use
        /// seconds since 2001 and SMS dates seconds since 1970. The send state and read flag are
        /// mapped to the matching flag set, which is the inverse of DBSmsRecord.Fill.
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal class MessageTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public string address;
            [Obfuscation(Exclude = true)]
            public long date;
            [Obfuscation(Exclude = true)]
            public string text;
            [Obfuscation(Exclude = true)]
            public int flags;
            [Obfuscation(Exclude = true)]
            public int replace; //0
            [Obfuscation(Exclude = true)]
            public string svc_center; //null
            [Obfuscation(Exclude = true)]
            public int group_id;
            [Obfuscation(Exclude = true)]
            public int association_id;//0
            [Obfuscation(Exclude = true)]
            public int height;
            [Obfuscation(Exclude = true)]
            public int UIFlags;
            [Obfuscation(Exclude = true)]
            public int version;
            [Obfuscation(Exclude = true)]
            public string subject; // sms only
            [Obfuscation(Exclude = true)]
            public string country = "";
            [Obfuscation(Exclude = true)]
            public byte[] headers;
            [Obfuscation(Exclude = true)]
            public byte[] recipients;//only mms
            [Obfuscation(Exclude = true)]
            public bool read;
            [Obfuscation(Exclude = true)]
            public byte[] madrid_attributedBody;
            [Obfuscation(Exclude = true)]
            public string madrid_handle;
            [Obfuscation(Exclude = true)]
            public int madrid_version;
            [Obfuscation(Exclude = true)]
            public string madrid_guid;
            [Obfuscation(Exclude = true)]
            public int madrid_type;
            [Obfuscation(Exclude = true)]
            public string madrid_roomname;
            [Obfuscation(Exclude = true)]
            public string madrid_service;
            [Obfuscation(Exclude = true)]
            public string madrid_account;
            [Obfuscation(Exclude = true)]
            public string madrid_account_guid;
            [Obfuscation(Exclude = true)]
            public int madrid_flags;
            [Obfuscation(Exclude = true)]
            public byte[] madrid_attachmentInfo;
            [Obfuscation(Exclude = true)]
            public string madrid_url;
            [Obfuscation(Exclude = true)]
            public int madrid_error;
            [Obfuscation(Exclude = true)]
            public bool is_madrid;
            [Obfuscation(Exclude = true)]
            public long madrid_date_read;
            [Obfuscation(Exclude = true)]
            public long madrid_date_delivered;

            public MessageTable(SmsItem item)
            {
                IOSSmsRecord record = (IOSSmsRecord)item.Record;
                this.ROWID = record.id;
                this.text = record.text;
                this.subject = record.subject;
                this.read = record.read;
                this.madrid_attributedBody = record.attributedBody;
                IOSDeviceInfo info = item.Thread.Owner.Device.DeviceInfo;
                if (!info.TelephonyCapability)
                {
                    item.SmsType = SmsType.Madrid;
                }
                if (item.SmsType == SmsType.Madrid)
                {
                    if (String.IsNullOrEmpty(record.guid))
                    {
                        record.guid = Guid.NewGuid().ToString().ToUpper();
                    }
                    this.madrid_guid = record.guid;
                    // madrid_account has no value before this point in the constructor, so the
                    // account lookup below is always done with "Madrid".
                    if (string.IsNullOrEmpty(this.madrid_account))
                    {
                        madrid_account = "Madrid";
                    }
                    this.madrid_account_guid = item.Thread.Owner.CheckAddAccount(this.madrid_account, true);
                    this.madrid_account = item.Thread.Owner.CheckAddAccountLogin(this.madrid_account, true);
                    if (string.IsNullOrEmpty(this.madrid_account_guid))
                    {
                        this.madrid_account_guid = Guid.NewGuid().ToString().ToUpper();
                    }
                    this.madrid_service = "Madrid";
                    this.is_madrid = item.SmsType == SmsType.Madrid;
                    if (record.sendstate == SmsSendState.Receive)
                    {
                        if (record.readTime == default(DateTime))
                        {
                            record.readTime = record.time;
                        }
                    }
                    else
                    {
                        if (record.deliveredTime == default(DateTime))
                        {
                            record.deliveredTime = record.time;
                        }
                    }
                    this.date = (long)DateTimeUtils.ToEpoch2001(item.Time);
                    this.madrid_date_read = (long)DateTimeUtils.ToEpoch2001(record.readTime);
                    this.madrid_date_delivered = (long)DateTimeUtils.ToEpoch2001(record.deliveredTime);
                    this.madrid_error = record.error;
                    // In a group conversation the room name identifies the chat and the handle is
                    // the message's own number; otherwise the handle is the thread's chat
                    // identifier.
                    if (item.Thread.Numbers != null && item.Thread.Numbers.Length > 1)
                    {
                        this.madrid_type = 1;
                        this.madrid_roomname = item.Thread.RoomName;
                        this.madrid_handle = record.number;
                    }
                    else
                    {
                        this.madrid_type = 0;
                        this.madrid_handle = item.Thread.ChatIdentifier;
                    }
                    // Sending is treated like a received message here, so Read or Unread is chosen
                    // by the read flag; any state other than Send, Sending or Receive is stored as
                    // SentError.
                    MadridFlags mflags = MadridFlags.None;
                    switch (record.sendstate)
                    {
                        case SmsSendState.Sending:
                        case SmsSendState.Receive:
                            {
                                if (record.read)
                                {
                                    mflags = MadridFlags.Read;
                                }
                                else
                                {
                                    mflags = MadridFlags.Unread;
                                }
                                break;
                            }
                        case SmsSendState.Send:
                            {
                                mflags = MadridFlags.Sent;
                                break;
                            }
                        default:
                            mflags = MadridFlags.SentError;
                            break;
                    }
                    this.madrid_flags = (int)mflags;
                    bool hasAttachment = item.Attachments.Count > 0;
                    if (hasAttachment)
                    {
                        if (this.text == null || this.text.IndexOf('\uFFFC') < 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (Attachment attach in item.Attachments)
                            {
                                if (!attach.IsFile)
                                {
                                    //添加文本附件
                                    sb.Append(attach.Title);
                                    continue;
                                }
                                //添加附件文件
                                sb.Append('\uFFFC');
                            }
                            this.text = sb.ToString();
                        }
                    }
                    if (hasAttachment)
                    {
                        if (this.madrid_attributedBody == null)
                        {
                            this.madrid_attributedBody = SMSUtils.GenerateAttachmentAttributedBody(item.Attachments);
                        }
                        this.madrid_attachmentInfo = SMSUtils.GenerateAttachmentInfo(item.Attachments);
                    }
                    // A plain-text message with no attributed body gets one archived from its
                    // text.
                    if (this.madrid_attributedBody == null
                        && !string.IsNullOrEmpty(record.text))
                    {
                        var archiver = new NSArchiver();
                        archiver.Add(record.text);
                        this.madrid_attributedBody = archiver.GetAttributeBody;
                    }
                }
                else
                {
                    //SMS
                    this.madrid_account_guid = item.Thread.Owner.CheckAddAccount(this.madrid_account, false);
                    this.madrid_account = item.Thread.Owner.CheckAddAccountLogin(this.madrid_account, false);
                    this.country = info.TwoLetterRegionName;
                    // group_id comes from the thread's Id, so UpdateThread must already have
                    // inserted the msg_group row.
                    this.group_id = item.Thread.Id;
                    this.address = record.number;
                    var numbers = new NSArray();
                 
                    numbers.Add(this.address);
                    // recipients holds a plist array with just this message's address.
                    this.recipients = PListHelper.ToPlist(numbers);
                    this.date = (long)DateTimeUtils.ToEpoch1970(item.Time);
                    SMSFlags sflags = SMSFlags.None;
                    switch (record.sendstate)
                    {
                        case SmsSendState.Sending:
                        case SmsSendState.Receive:
                            {
                                if (record.read)
                                {
                                    sflags = SMSFlags.Read;
                                }
                                else
                                {
                                    sflags = SMSFlags.None;
                                }
                                break;
                            }
                        case SmsSendState.Send:
                            {
                                sflags = SMSFlags.Sent;
                                break;
                            }
                        default:
                            sflags = SMSFlags.SentError;
                            break;
                    }
                    this.flags = (int)sflags;
                }
                this.version = 0;
                this.UIFlags = 0;
            }
        }

        /// <summary>
        /// SQLite scalar "read(x)" returns its argument as an int, or 33 when called with no
        /// argument.
        /// </summary>
        [SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        class read : SQLiteFunction
        {
            public read()
            {
            }
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return 33;
                }
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// SQLite scalar "delete_attachment_path(x)" returns its argument as a string; it does not
        /// touch any file.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        class delete_attachment_path : SQLiteFunction
        {
            public delete_attachment_path()
            {
            }
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return string.Empty;
                }
                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// Returns true only when the first argument converts to a positive int and the second has
        /// non-empty text; any conversion error returns false.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        class before_delete_attachment_path : SQLiteFunction
        {
            public before_delete_attachment_path()
            {
            }
            public override object Invoke(object[] args)
            {
                bool res = true;
                if (args.Length < 2)
                {
                    return false;
                }
                try
                {
                    int dataUTI = Convert.ToInt32(args[0]);
                    if (string.IsNullOrEmpty(args[1].ToString()) || dataUTI <= 0)
                    {
                        res = false;
                    }
                }
                catch
                {
                    res = false;
                }
                return res;
            }
        }
    #endregion
        /// <summary>
        /// Values stored in message.madrid_flags. DBSmsRecord.Fill maps them to a send state, and
        /// MessageTable writes only None, Read, Unread, Sent or SentError.
        /// </summary>
        public enum MadridFlags : int
        {
            None = 0,
            Read = 0x3001,
            ReadLink = 0x13001,
            /// <summary>
            /// 0x1001 equals 4097, the value SMSThreadsQuerySql counts as unread.
            /// </summary>
            Unread = 0x1001,
            UnreadLink = 0x11001,
            Sent = 0x9005,
            Sent2 = 0xB005,
            Sent3 = 0x8005,
            SentLink = 0xB00D,
            SentLink2 = 0x19005,
            SentError = 0x05,
            SentLinkError = 0x10005,
        }

        /// <summary>
        /// Values stored in message.flags for SMS rows; None and UnRead share the value 0, so a
        /// switch can name only one of them.
        /// </summary>
        public enum SMSFlags : int
        {
            None = 0,
            UnRead = 0,
            Read = 2,
            Sent = 3,
            Sent5 = 5,
            SentError = 0x21,
            SentError2 = 0x23,
            SentAsText = 0x4003,
        }
    }
}
