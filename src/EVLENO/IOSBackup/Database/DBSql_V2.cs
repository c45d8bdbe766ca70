/*
 * Reads and writes a message database kept in a SQLite file, working through the SQLSource helper.
 * The static constructor loads the SQL batches and registers the custom functions. The instance
 * constructor opens the file and can run Init, which keeps a valid stored version or creates the
 * file from scratch. GetChats(ChatItem) and GetMessages load rows once into chatList and
 * attachmentList and keep them until Clear or Dispose. The save methods resolve handles through
 * sameNumberHandlers, a cache that Transaction empties when it commits, and they add join rows.
 * The Major part of version selects between query variants throughout.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml.Serialization;
using WUL.Database;
using WUL.Database.SQLite;
using WUL.Serialization.Xml;

using EVLENO.IOSBackup;
using WUL.Configuration;

namespace EVLENO.IOSBackup.Database
{
    internal sealed partial class DBSql_V2 : IMessageDatabase, IDisposable
    {
        #region 字段

        /// <summary>
        /// Init may replace this with the version stored in the file, or with 6.0 or 7.0 after
        /// creating the file. Every later Major &gt;= 7, 8 or 9 check reads the result.
        /// </summary>
        private Version version;
        /// <summary>
        /// Path of the database file. It is also the data source handed to SQLSource.
        /// </summary>
        private string sqlName;
        private SQLSource sqlite;
        /// <summary>
        /// Filled on the first GetMessages call with every attachment row and scanned once per
        /// message. Clear and Dispose set it to null so the next call reloads it.
        /// </summary>
        private IList<MessageContent> attachmentList;
        /// <summary>
        /// Holds the TSQV rows from GetTSQVChats, loaded on the first GetChats(ChatItem) call and
        /// dropped by Clear and Dispose.
        /// </summary>
        private IList<TSQV> chatList;
        /// <summary>
        /// Set by BeginTransaction. Transaction takes it, sets the field back to null, and commits
        /// the taken object.
        /// </summary>
        private SQLiteTransaction transaction;

        /// <summary>
        /// Statement batches loaded in the static constructor. Each delete batch runs in one
        /// ExecuteTransaction call with a single id parameter bound to the record's Id.
        /// </summary>
        private static readonly string[] deleteChatSqles;
        private static readonly string[] deleteMessageSqles;
        private static readonly string[] deleteAttachmentSqles;
        /// <summary>
        /// Clear always runs this batch. It runs clearSqlesV9 as well only when Major is 9 or
        /// higher.
        /// </summary>
        private static readonly string[] clearSqles;
        private static readonly string[] clearSqlesV9;

        private const string CountMessagesSql = "select count(*) from message";
        private const string CountNormalMessagesSql = "select count(*) from message where message.item_type = 0";
        private const string SelectHandleSql = "select * from handle where id=@id and service=@service or (id <> uncanonicalized_id and uncanonicalized_id=@id)";
        /// <summary>
        /// Per chat, room_name falls back to chat_identifier when empty, and number and numberex
        /// join the participants' handle ids with semicolons. unread_count counts only incoming
        /// unread messages. SQLite takes the bare text, subject and date from the row holding
        /// max(msg.ROWID). Rows are sorted newest first, then by ROWID descending.
        /// </summary>
        private const string SelectChatsSql = "select chat.ROWID as id, chat.properties, chat.service_name,  (case when chat.room_name is null or length(chat.room_name)=0  then chat.chat_identifier else chat.room_name  end) as room_name,  chat.account_id, chat.account_login, chat_msg_stat.msgcount, chat_msg_stat.unread_count,chat_msg_stat.lastmsgid, chat_msg_stat.text, chat_msg_stat.subject, chat_msg_stat.date, handle.number, handle.numberex  from chat left outer join (select chat_handle_join.chat_id as chat_id, group_concat(handle.id, ';') as number, group_concat(handle.uncanonicalized_id,';') as numberex from chat_handle_join left outer join handle on chat_handle_join.handle_id=handle.ROWID group by chat_handle_join.chat_id) handle on chat.ROWID=handle.chat_id left outer join (select chat_message_join.chat_id, count(msg.ROWID) as msgcount, count(case when msg.is_read = 0 and msg.is_from_me = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.[subject] as subject, msg.date as date from chat_message_join left outer join message msg on msg.ROWID = chat_message_join.message_id group by chat_message_join.chat_id) chat_msg_stat on chat.ROWID = chat_msg_stat.chat_id order by chat_msg_stat.date desc, chat.ROWID desc";
        /// <summary>
        /// These four message queries differ only in their where clause: item_type = 0, a chat_id
        /// filter, both, or neither. The left outer joins keep messages that have no handle or no
        /// chat, and for those number and chat_id come back null.
        /// </summary>
        private const string SelectMessagesSql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";
        private const string SelectNormalMessagesSql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id where message.item_type=0 ";
        private const string SelectChatMessagesSql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id where chat_message_join.chat_id=@chat_id";
        private const string SelectChatNormalMessagesSql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id where message.item_type=0 and chat_message_join.chat_id=@chat_id";
        /// <summary>
        /// The basic variant below leaves out transfer_name and total_bytes.
        /// </summary>
        private const string SelectAttachmentsSql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.transfer_name as name, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.total_bytes, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";
        private const string SelectAttachmentsBasicSql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";

        /// <summary>
        /// Schema batches that Init runs on a newly created file: createSqlesV7 when Major is 7 or
        /// higher, otherwise createSqles. Several entries are shared between the two.
        /// </summary>
        private static readonly string[] createSqles;
        private static readonly string[] createSqlesV7;

        /// <summary>
        /// Handle cache keyed by HandleKey(service, id), with a second key for a differing
        /// uncanonicalized id. AddHandle fills it. Transaction and Clear empty it.
        /// </summary>
        private Dictionary<string, HSQV_V3> sameNumberHandlers = new Dictionary<string, HSQV_V3>();

        #endregion
        #region 构造与析构

        /// <summary>
        /// Runs once before the class is first used. Registering the three function types lets the
        /// SQL statements this class runs call read, delete_attachment_path and
        /// before_delete_attachment_path.
        /// </summary>
        static DBSql_V2()
        {
            deleteChatSqles = new string[]
            {
                Strings.Get(74609),
                Strings.Get(74702)
            };
            deleteMessageSqles = new string[]
            {
                Strings.Get(64281),
                Strings.Get(74767),
                Strings.Get(74868),
                Strings.Get(75090)
            };
            deleteAttachmentSqles = new string[]
            {
                Strings.Get(75203),
                Strings.Get(75280)
            };
            clearSqles = new string[]
            {
                Strings.Get(75399),
                Strings.Get(75432),
                Strings.Get(75491),
                Strings.Get(75548),
                Strings.Get(64659),
                Strings.Get(75585),
                Strings.Get(75630)
            };
            clearSqlesV9 = new string[]
            {
                Strings.Get(75701)
            };
            createSqles = new string[]
            {
                Strings.Get(75758),
                Strings.Get(76416),
                Strings.Get(76702),
                Strings.Get(76956),
                Strings.Get(77694),
                Strings.Get(77876),
                Strings.Get(78003),
                Strings.Get(78171),
                Strings.Get(78282),
                Strings.Get(78532),
                Strings.Get(78878),
                Strings.Get(79242),
                Strings.Get(79394),
                Strings.Get(80264),
                Strings.Get(83164),
                Strings.Get(83322),
                Strings.Get(83417),
                Strings.Get(83569),
                Strings.Get(83705),
                Strings.Get(83826),
                Strings.Get(83941),
                Strings.Get(84068),
                Strings.Get(84195),
                Strings.Get(84461),
                Strings.Get(85295),
                Strings.Get(85679),
                Strings.Get(85857),
                Strings.Get(86005),
                Strings.Get(86175),
                Strings.Get(87347),
                Strings.Get(88109),
                Strings.Get(88309),
                Strings.Get(88729),
                Strings.Get(88913),
                Strings.Get(89109),
                Strings.Get(89703),
                Strings.Get(90121),
                Strings.Get(90273),
                Strings.Get(90441),
                Strings.Get(90609),
                Strings.Get(90787),
                Strings.Get(90965),
                Strings.Get(91135)
            };
            createSqlesV7 = new string[]
            {
                Strings.Get(75758),
                Strings.Get(91303),
                Strings.Get(91551),
                Strings.Get(92165),
                Strings.Get(92282),
                Strings.Get(92385),
                Strings.Get(92733),
                Strings.Get(93099),
                Strings.Get(93767),
                Strings.Get(95855),
                Strings.Get(83569),
                Strings.Get(83164),
                Strings.Get(83417),
                Strings.Get(83705),
                Strings.Get(96507),
                Strings.Get(96893),
                Strings.Get(97357),
                Strings.Get(98123),
                Strings.Get(85679),
                Strings.Get(98889),
                Strings.Get(99311),
                Strings.Get(99879),
                Strings.Get(100273),
                Strings.Get(90121),
                Strings.Get(100883),
                Strings.Get(101045),
                Strings.Get(101209),
                Strings.Get(101381),
                Strings.Get(90965),
                Strings.Get(101555)
            };
            SQLiteFunction.RegisterFunction(typeof(SQLReadFunction));
            SQLiteFunction.RegisterFunction(typeof(SQLDeleteAttachmentPathFunction));
            SQLiteFunction.RegisterFunction(typeof(BeforeSQLDeleteAttachmentPathFunction));
        }

        /// <summary>
        /// The SQLSource is set up with ISO8601 dates, UTC kind and WAL journal mode. With inited
        /// false, the file is neither checked nor created here.
        /// </summary>
        public DBSql_V2(Version version, string sqlName, bool inited)
        {
            this.version = version;
            this.sqlName = sqlName;

            this.sqlite = new SQLSource(this.sqlName, SQLiteDateFormats.ISO8601, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal);

            if (inited)
            {
                this.Init();
            }
        }

        /// <summary>
        /// Passing false releases nothing, because Dispose only clears state when disposing is
        /// true.
        /// </summary>
        ~ DBSql_V2()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the cached lists and the transaction reference, then disposes the SQLSource.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.transaction = null;
                this.attachmentList = null;
                this.chatList = null;
                this.sqlite.Dispose();
            }
        }

        private void Init()
        {
            FileInfo fileInfo = new FileInfo(this.sqlName);

            // A missing or zero-length file goes straight to creation. Otherwise the stored
            // version is checked first.
            bool inited = !fileInfo.Exists || fileInfo.Length <= 0;

            if (!inited)
            {
                try
                {
                    string data_version = this.sqlite.ScalarValueEx(Strings.Get(65020));
                    if (!String.IsNullOrEmpty(data_version))
                    {
                        // The last three digits are the minor part and everything before them is
                        // the major part. For example, "9000" gives major 9 and minor 0, so
                        // version becomes 9.0. "12003" has minor 3 and changes nothing, and values
                        // shorter than 4 characters are ignored.
                        if (data_version.Length >= 4)
                        {
                            int major = this.version.Major;
                            int minor = this.version.Minor;
                            if (Int32.TryParse(data_version.Substring(0, data_version.Length - 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out major))
                            {
                                if (Int32.TryParse(data_version.Substring(data_version.Length - 3, 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out minor))
                                {
                                    // The stored version is adopted only when its major is at
                                    // least 6, differs from the current major, and its minor is
                                    // zero.
                                    if (major >= 6
                                        && major != this.version.Major
                                        && minor == 0)
                                        this.version = new Version(major, minor);
                                }
                            }
                        }
                    }
                }
                catch(SQLiteException sqlException)
                {
                    Log.Exception(string.Format(Strings.Get(65162), this.sqlName), sqlException);

                    // Only a corrupt-database error causes a rebuild: the connection is closed so
                    // the file can be deleted, and the block below recreates it. Any other SQLite
                    // error is only logged, and the file and version are kept.
                    if(sqlException.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        inited = true;

                        if(this.sqlite.Connection.State != ConnectionState.Closed)
                        {
                            this.sqlite.Connection.Close();
                        }
                        fileInfo.Delete();
                    }
                }
            }

            if (inited)
            {
                try
                {
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }

                    SQLiteConnection.CreateFile(this.sqlName);

                    // The version collapses to 7.0 or 6.0 to match the schema just created. A
                    // requested 9.x therefore becomes 7.0, and later Major >= 8 and >= 9 checks
                    // take the older branches.
                    if (this.version.Major >= 7)
                    {
                        this.version = new Version(7, 0);
                        this.sqlite.ExecuteTransaction(createSqlesV7, new SQLiteParameter[0]);
                    }
                    else
                    {
                        this.version = new Version(6, 0);
                        this.sqlite.ExecuteTransaction(createSqles, new SQLiteParameter[0]);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        #endregion
        #region 事务处理

        public void BeginTransaction()
        {
            // The connection is opened here when needed, because the transaction has to start on
            // an open connection.
            if (this.sqlite.Connection.State != ConnectionState.Open)
            {
                this.sqlite.Connection.Open();
            }
            this.transaction = this.sqlite.Connection.BeginTransaction();
        }

        public void Transaction()
        {
            // The handle cache is emptied even when no transaction is pending.
            this.sameNumberHandlers.Clear();
            SQLiteTransaction transaction = this.transaction;
            if (transaction != null)
            {
                try
                {
                    // The field is cleared before Commit, so a failed commit is rolled back and
                    // rethrown without the transaction being kept. The finally block disposes it
                    // in both cases.
                    this.transaction = null;
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        #endregion
        #region 基础方法

        public bool Exist
        {
            get
            {
                // Checks only that the file exists, not whether it holds a valid schema.
                return File.Exists(this.sqlName);
            }
        }

        #endregion
        #region 会话

        /// <summary>
        /// 获取所有聊天记录
        /// </summary>
        public IList<ChatMessage> GetChats()
        {
            // Queries the database again on every call and copies each row into a new ChatMessage,
            // without using or filling chatList.
            var l = new List<ChatMessage>();
            var chats = GetTSQVChats();
            foreach (var c in chats)
            {
                ChatMessage entry = new ChatMessage();
                c.CopyTo(entry);
                l.Add(entry);
            }

            return l;
        }

        /// <summary>
        /// 根据会话ID筛选返回聊天记录
        /// </summary>
        public IList<ChatMessage> GetChats(ChatItem chat)
        {
            if (this.chatList == null)
            {
                this.chatList = GetTSQVChats();
            }
            List<ChatMessage> list = new List<ChatMessage>();

            // An empty ThreadIds list gets the chat's own Id added, which changes the chat's data.
            // Later calls then reuse that entry.
            if (chat.Data.ThreadIds != null)
            {
                if (chat.Data.ThreadIds.Count == 0)
                {
                    chat.Data.ThreadIds.Add(chat.Id);
                }
            }

            Dictionary<int, int> chat_ids = new Dictionary<int, int>();
            foreach (var chat_id in chat.Data.ThreadIds)
            {
                // A duplicate thread id makes Dictionary.Add throw ArgumentException.
                chat_ids.Add(chat_id, 0);
            }

            foreach (var c in this.chatList)
            {
                if (chat_ids.ContainsKey(c.chat_id))
                {
                    ChatMessage entry = new ChatMessage();
                    c.CopyTo(entry);
                    // ChatId is set to the calling chat's Id, so rows from every merged thread
                    // appear under one chat.
                    entry.ChatId = chat.Id;
                    list.Add(entry);
                }
            }

            // Sorting is needed only when several threads were merged. Rows from a single thread
            // keep their query order.
            if (chat.Data.ThreadIds.Count > 1)
                list.Sort(this.CompareMessages);
            
            return list;
        }
        #endregion
        #region 消息
        /// <summary>
        /// 获取消息内容
        /// </summary>
        public IList<ContentData> GetMessages(MessageItem message, string imsiNumber, bool isDuoKa)
        {
            if (this.attachmentList == null)
            {
                // Major 7 and above use the V7 attachment query, and older versions use the basic
                // one.
                if (this.version.Major >= 7)
                {
                    this.attachmentList = GetAttachmentsV7();
                }
                else
                {
                    this.attachmentList = GetAttachments();
                }
            }

            List<MessageContent> attachments = new List<MessageContent>();
            // Linear scan of every cached attachment for each message, keeping those whose msg_id
            // equals the message Id.
            foreach (var attachment in attachmentList)
            {
                if (attachment.msg_id == message.Id)
                {
                    attachments.Add(attachment);
                }
            }

            return ChatAttachmentInfo(message, imsiNumber, isDuoKa, attachments);
        }
        /// <summary>
        /// 获取消息总数(不包含通知类的消息)
        /// </summary>
        public long GetMsgCount()
        {
            long count = 0;
            // Versions below 7 always return 0, and so does any query error, which is logged.
            if (this.version.Major >= 7)
            {
                try
                {
                    count = this.sqlite.ScalarValue("select count(*) from message where message.item_type = 0");
                }
                catch (Exception ex)
                {
                    Log.Exception("执行GetBakMsgCount失败", ex);
                }
            }
            return count;
        }

        public IList<string> GetAccounts()
        {
            List<string> accounts = new List<string>();

            try 
	        {	        
		        // Returns each distinct non-empty service_name in sorted order. On any error the
		        // names collected so far are returned.
		        string strSql = "select distinct service_name from chat order by service_name";
                
                using(var reader = this.sqlite.ExecuteReader(strSql, new SQLiteParameter[0]))
                {
                    while (reader.Read())
                    {
                        var account = reader.GetString(0);
                        if (!string.IsNullOrEmpty(account))
                        {
                            accounts.Add(account);
                        }
                    }
                }
                
	        }
	        catch (Exception ex)
	        {
                Log.Exception(ex);
	        }

            return accounts;
        }

        private IList<ContentData> ChatAttachmentInfo(MessageItem message, string imsiNumber, bool isDuoKa, IList<MessageContent> attachments)
        {
            List<ContentData> contents = new List<ContentData>();
            if (message.Text != null && attachments != null && attachments.Count > 0)
            {
                int attachmentIndex = 0;
                StringBuilder text = new StringBuilder();
                foreach (char ch in message.Text)
                {
                    if (ch == '\uFFFC')
                    {
                        if (text.Length > 0)
                        {
                            ContentData textData = new ContentData();
                            MessageContent textContent = new MessageContent(text.ToString());
                            textContent.Fill(message, textData, imsiNumber, isDuoKa);
                            contents.Add(textData);
                            // The buffer is emptied so the next text run starts fresh.
                            text.Remove(0, text.Length);
                        }
                        // A mark with no matching attachment adds nothing, but the index still
                        // advances.
                        if (attachments.Count - 1 >= attachmentIndex)
                        {
                            ContentData attachmentData = new ContentData();
                            attachments[attachmentIndex].Fill(message, attachmentData, imsiNumber, isDuoKa);
                            contents.Add(attachmentData);
                        }
                        attachmentIndex++;
                    }
                    else
                    {
                        text.Append(ch);
                    }
                }
                if (text.Length > 0)
                {
                    ContentData lastData = new ContentData();
                    MessageContent lastContent = new MessageContent(text.ToString());
                    lastContent.Fill(message, lastData, imsiNumber, isDuoKa);
                    contents.Add(lastData);
                }
            }
            return contents;
        }

        #endregion
        #region 保存

        /// <summary>
        /// Passes null as the original, so SaveRecord gets only the current values.
        /// </summary>
        private int Save(string table, RecordItem record, object data)
        {
            return this.Save(table, record, null, data);
        }

        private int Save(string table, RecordItem record, object original, object current)
        {
            // After an insert that affected rows, record.Id is set to the new row id. Join rows
            // and later saves rely on that Id.
            int result = this.sqlite.SaveRecord(table, ((IRecord)record).State, original, current);
            if (result > 0)
            {
                if (((IRecord)record).State == RecordState.Added)
                {
                    record.Id = this.LastInsertRowID();
                }
            }
            return result;
        }

        public int SaveChat(ChatItem chat)
        {
            int result = 0;
            switch (chat.State)
            {
                case RecordState.Deleted:
                    return this.DeleteChat(chat);
                case RecordState.Modified:
                    {
                        chat.SyncData();
                        CSQV original = new CSQV(chat, chat.OriginalData);
                        CSQV current = new CSQV(chat, chat.Data);
                        result = this.Save(Strings.Get(65418), chat, original, current);
                        break;
                    }
                case RecordState.Added:
                    {
                        chat.SyncData();
                        CSQV current = new CSQV(chat, chat.Data);
                        // A chat whose guid is already stored is not inserted again. Its existing
                        // row id is adopted and the save counts as 1.
                        object existingID = this.SelectChatID(current.guid);
                        if (existingID != null)
                        {
                            result = 1;
                            chat.Id = Convert.ToInt32(existingID);
                        }
                        else
                        {
                            result = this.Save(Strings.Get(65418), chat, current);
                        }

                        // Copies the chat's id into each message before the messages are saved.
                        foreach (MessageItem message in chat.Messages)
                        {
                            message.ChatId = chat.Id;
                        }

                        // One join object is reused for every number, with its fields reassigned
                        // before each SaveRecord.
                        KSQV_V3 chatHandle = new KSQV_V3();
                        string country = chat.Owner.Device.Info.CountryCode;
                        foreach (string number in chat.Numbers)
                        {
                            // Empty numbers and those PhoneNumber.IsValid rejects get no handle.
                            if (string.IsNullOrEmpty(number) || !PhoneNumber.IsValid(number))
                            {
                                continue;
                            }

                            string handleID = PhoneNumber.Format(country, number, true);
                            // With exactly one number and a non-empty chat_identifier, the
                            // identifier replaces the formatted number as the handle id.
                            if (chat.Numbers.Length == 1)
                            {
                                if (!string.IsNullOrEmpty(current.chat_identifier))
                                {
                                    handleID = current.chat_identifier;
                                }
                            }

                            HSQV_V3 handle;
                            IList<HSQV_V3> handles = SelectHandle(handleID, current.service_name);
                            if (handles != null && handles.Count > 0)
                            {
                                handle = handles[0];
                            }
                            else
                            {
                                handle = new HSQV_V3();
                                handle.ROWID = 0;
                                handle.id = handleID;
                                handle.service = current.service_name;
                                handle.country = country;
                                handle.uncanonicalized_id = PhoneNumber.Format(country, number, false);
                                // A new handle takes the last insert row id and is cached, so
                                // later numbers in this transaction find it without a query.
                                if (this.sqlite.SaveRecord(Strings.Get(65427), RecordState.Added, handle) > 0)
                                {
                                    handle.ROWID = this.LastInsertRowID();
                                    this.AddHandle(handle);
                                }
                            }

                            // A handle still at ROWID 0 was not stored, so no join row is written
                            // for it.
                            if (handle.ROWID != 0)
                            {
                                chatHandle.chat_id = chat.Id;
                                chatHandle.handle_id = handle.ROWID;
                                if (!this.ExistChatHandle(chatHandle.chat_id, chatHandle.handle_id))
                                {
                                    this.sqlite.SaveRecord(Strings.Get(65440), RecordState.Added, chatHandle);
                                }
                            }
                        }
                        break;
                    }
            }
            return result;
        }

        private bool ExistChatHandle(int chat_id, int handle_id)
        {
            try
            {
                // The two ids are formatted into the SQL text with invariant digits. Any error
                // counts as not found, which leads the caller to insert the join.
                string strSql = string.Format(NumberFormatInfo.InvariantInfo, Strings.Get(65473), chat_id, handle_id);
                return Convert.ToInt32(this.sqlite.ScalarValue(strSql)) > 0;
            }
            catch
            {
                return false;
            }
        }

        public int SaveMessage(MessageItem message)
        {
            int result = 0;
            switch (message.State)
            {
                case RecordState.Deleted:
                    return this.DeleteMessage(message);
                case RecordState.Modified:
                    {
                        YSQV_V3 original = new YSQV_V3(message, message.OriginalData);
                        YSQV_V3 current = new YSQV_V3(message, message.Data);
                        result = this.Save(Strings.Get(55268), message, original, current);
                        break;
                    }
                case RecordState.Added:
                    {
                        string country = message.Chat.Owner.Device.Info.CountryCode;
                        string handleID = PhoneNumber.Format(country, message.Number, true);
                        // With exactly one number and a non-empty ChatIdentifier, the chat's
                        // identifier replaces the formatted message number as the handle id.
                        if (message.Chat.Numbers.Length == 1)
                        {
                            if (!string.IsNullOrEmpty(message.Chat.ChatIdentifier))
                            {
                                handleID = message.Chat.ChatIdentifier;
                            }
                        }

                        HSQV_V3 handle = null;
                        // The service text is picked by whether the message kind is IMessage, and
                        // that service is also part of the handle lookup key.
                        string service = message.Kind != MessageKind.IMessage ? Strings.Get(64871) : Strings.Get(64891);
                        // An empty handle id skips handle resolution, so handle stays null and
                        // handle_id keeps the value set when the row was built.
                        if (!string.IsNullOrEmpty(handleID))
                        {
                            IList<HSQV_V3> handles = SelectHandle(handleID, service);
                            if (handles != null && handles.Count > 0)
                            {
                                handle = handles[0];
                            }
                            else
                            {
                                handle = new HSQV_V3();
                                handle.ROWID = 0;
                                handle.id = handleID;
                                handle.service = service;
                                handle.country = country;
                                handle.uncanonicalized_id = PhoneNumber.Format(country, message.Number, false);
                                if (this.sqlite.SaveRecord(Strings.Get(65427), RecordState.Added, handle) > 0)
                                {
                                    handle.ROWID = this.LastInsertRowID();
                                    this.AddHandle(handle);
                                }
                                // Chat-handle joins are added here only for handles newly inserted
                                // by this call, and only when message.ChatId is set.
                                if (handle.ROWID != 0)
                                {
                                    if (message.ChatId != 0)
                                    {
                                        KSQV_V3 chatHandle = new KSQV_V3();
                                        chatHandle.chat_id = message.ChatId;
                                        chatHandle.handle_id = handle.ROWID;
                                        if (!this.ExistChatHandle(chatHandle.chat_id, chatHandle.handle_id))
                                        {
                                            this.sqlite.SaveRecord(Strings.Get(65440), RecordState.Added, chatHandle);
                                        }
                                    }
                                }
                            }
                        }

                        YSQV_V3 current = new YSQV_V3(message, message.Data);
                        if (handle != null)
                        {
                            current.handle_id = handle.ROWID;
                        }
                        result = this.Save(Strings.Get(55268), message, current);
                        if (result > 0)
                        {
                            ESQV_V3 chatMessage = new ESQV_V3();
                            // The join uses message.Chat.Id, which SaveChat must already have set
                            // to the stored row id.
                            chatMessage.chat_id = message.Chat.Id;
                            chatMessage.message_id = message.Id;
                            this.sqlite.SaveRecord(Strings.Get(65621), RecordState.Added, chatMessage);
                        }
                        break;
                    }
            }
            return result;
        }

        public int SaveAttachment(AttachmentItem attachment)
        {
            int result = 0;
            switch (attachment.State)
            {
                case RecordState.Deleted:
                    return this.DeleteAttachment(attachment);
                case RecordState.Modified:
                    {
                        // Only the current data is passed, as HSQV holds a single set of values
                        // for the save.
                        HSQV data = new HSQV(attachment);
                        result = this.Save(Strings.Get(65656), attachment, data);
                        break;
                    }
                case RecordState.Added:
                    {
                        // Attachments of unknown media type write no row but report 1, so callers
                        // see them as saved.
                        if (attachment.MediaType != MediaType.Unknown)
                        {
                            HSQV data = new HSQV(attachment);
                            result = this.Save(Strings.Get(65656), attachment, data);
                            if (result > 0)
                            {
                                FSQV_V3 messageAttachment = new FSQV_V3();
                                // attachment.Message.Id must already be the stored message row id,
                                // so the message has to be saved first.
                                messageAttachment.message_id = attachment.Message.Id;
                                messageAttachment.attachment_id = attachment.Id;
                                this.sqlite.SaveRecord(Strings.Get(65677), RecordState.Added, messageAttachment);
                            }
                        }
                        else
                        {
                            result = 1;
                        }
                        break;
                    }
            }
            return result;
        }

        public int Clear()
        {
            if (this.attachmentList != null)
            {
                this.attachmentList = null;
            }
            if (this.chatList != null)
            {
                this.chatList = null;
            }
            // Dropping all three caches makes the next reads reload from the emptied tables.
            this.sameNumberHandlers.Clear();
            // Returns the combined result of the base clear batch and, for Major 9 or higher, the
            // extra batch.
            int result = this.sqlite.ExecuteTransaction(clearSqles, null);
            if (this.version.Major >= 9)
            {
                result += this.sqlite.ExecuteTransaction(clearSqlesV9, null);
            }
            return result;
        }

        private int DeleteChat(ChatItem chat)
        {
            // All three delete methods bind the record's Id to the same parameter name and run
            // their batch in one transaction. The Id must be the stored row id.
            SQLiteParameter id = new SQLiteParameter(Strings.Get(51371), DbType.Int32);
            id.Value = chat.Id;
            return this.sqlite.ExecuteTransaction(deleteChatSqles, new SQLiteParameter[] { id });
        }

        private int DeleteMessage(MessageItem message)
        {
            SQLiteParameter id = new SQLiteParameter(Strings.Get(51371), DbType.Int32);
            id.Value = message.Id;
            return this.sqlite.ExecuteTransaction(deleteMessageSqles, new SQLiteParameter[] { id });
        }

        private int DeleteAttachment(AttachmentItem attachment)
        {
            SQLiteParameter id = new SQLiteParameter(Strings.Get(51371), DbType.Int32);
            id.Value = attachment.Id;
            return this.sqlite.ExecuteTransaction(deleteAttachmentSqles, new SQLiteParameter[] { id });
        }

        #endregion
        #region GetXXXDB

        private IList<ASQV> GetASQVChats()
        {
            return this.sqlite.ExecuteReader<ASQV>(Strings.Get(66175));
        }

        private IList<TSQV> GetTSQVChats()
        {
            string strSql = Strings.Get(68623);
            // Major 8 and above switch to an alternate query that still maps into TSQV.
            if (this.version.Major >= 8)
            {
                strSql = Strings.Get(69697);
            }
            return this.sqlite.ExecuteReader<TSQV>(strSql);
        }

        private IList<TSQV> GetTSQVChats(int chatID)
        {
            string strSql = Strings.Get(70825);
            if (this.version.Major >= 8)
            {
                strSql = Strings.Get(71981);
            }

            // The chat id is bound as a parameter and not formatted into the SQL text.
            var id = new SQLiteParameter(Strings.Get(61090), chatID);
            return this.sqlite.ExecuteReader<TSQV>(strSql, new SQLiteParameter[] { id });
        }

        private IList<MessageContent> GetAttachmentsV7()
        {
            return this.sqlite.ExecuteReader<MessageContent>(Strings.Get(73185));
        }

        private IList<MessageContent> GetAttachments()
        {
            return this.sqlite.ExecuteReader<MessageContent>(Strings.Get(73955));
        }

        private int LastInsertRowID()
        {
            // The row id comes back as a long and is cast to int.
            return (int)this.sqlite.LastInsertRowID();
        }
        #endregion

        #region V3
        
        public int GetRecordCount()
        {
            // Major 8 and above use a different count statement, and the scalar result is
            // converted to Int32.
            string strSql = Strings.Get(55510);
            if (this.version.Major >= 8)
            {
                strSql = Strings.Get(65724); 
            }
            return Convert.ToInt32(this.sqlite.ScalarValue(strSql));
        }

        private static string HandleKey(string service, string id) 
		{
			// Joins service and id with a fixed separator, so the same id under two services gives
			// two different keys.
			return string.Concat(service, Strings.Get(65837), id);
		}

        private void AddHandle(HSQV_V3 handle)
        {
            // Later registrations overwrite earlier ones under the same key. A differing
            // uncanonicalized id is registered as a second key for the same handle.
            this.sameNumberHandlers[HandleKey(handle.service, handle.id)] = handle;
            if (!String.IsNullOrEmpty(handle.uncanonicalized_id))
            {
                if (handle.uncanonicalized_id != handle.id)
                {
                    this.sameNumberHandlers[HandleKey(handle.service, handle.uncanonicalized_id)] = handle;
                }
            }
        }

        private IList<DBSql_V2.HSQV_V3> SelectHandle(string handleID, string service)
        {
            List<HSQV_V3> handles;
            HSQV_V3 handle;
            // On a cache hit a one-element list is returned without querying.
            if(this.sameNumberHandlers.TryGetValue(HandleKey(service, handleID), out handle))
            {
                handles = new List<HSQV_V3>();
                handles.Add(handle);
            }
            else
            {
                handles = this.sqlite.ExecuteReader<HSQV_V3>(
                    Strings.Get(65844),
                    new SQLiteParameter[]
                    {
                        new SQLiteParameter(Strings.Get(51371), handleID),
                        new SQLiteParameter(Strings.Get(66068), service)
                    }
                );
                // Every matched row is cached under its own service and ids. A lookup that matches
                // nothing is not cached, so the query runs again on the next call.
                if (handles != null && handles.Count > 0)
                {
                    foreach (var SQLHandle in handles)
                    {
                        this.AddHandle(SQLHandle);
                    }
                }
            }            

            return handles;
        }

        private object SelectChatID(string guid)
        {
            // SaveChat treats a null result as meaning no chat has this guid.
            object result = this.sqlite.ExecuteScalar(Strings.Get(66085), new SQLiteParameter[] { new SQLiteParameter(Strings.Get(66164), guid) });

            return result;
        }

        #endregion
    }
}
