/*
 * Reads and writes a device's SQLite message store. It creates the database from one of two
 * embedded schemas when the file is missing, empty or corrupt, and picks its SQL by the schema
 * major version it settles on. Reads run one wide query per table and cache the rows, so threads,
 * messages and attachments are joined in memory. Writes go through Update methods that switch on
 * each item's DataItemState, reuse or insert handle and chat rows, and link rows through join
 * tables using the rowid of the previous insert. Callers bracket writes with BeginUpdate and
 * EndUpdate, which open and commit one transaction and drop the handle cache.
 */
namespace ZALRELIN.Device.IOS.SMS {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Data;
	using System.Data.SQLite;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Xml.Serialization;
	using ZALRELIN.Common;
	using ZALRELIN.Common.Data;
	using ZALRELIN.Device.Base;

	internal sealed partial class SMSDB6 : ISMSDB, IDisposable {
		/// <summary>
		/// Schema major version that selects SQL variants: item_type filters from 8, display_name
		/// and attachment columns from 7, and deleted_messages clearing from 9. CheckCreateDB may
		/// replace the value passed in with the version stored in the file, or with the version of
		/// the schema it creates.
		/// </summary>
		private Version dbVersion;
		/// <summary>
		/// Path of the database file; Exists checks it and CheckCreateDB deletes it when the file
		/// is corrupt.
		/// </summary>
		private string dbPath;
		/// <summary>
		/// Connection wrapper opened in WAL journal mode with ISO8601 UTC dates; every query and
		/// write in this class goes through it.
		/// </summary>
		private SqliteHelper helper;

		#region Cache data
		/// <summary>
		/// Every attachment row, loaded on the first GetAttachments call with the query that
		/// matches dbVersion and then filtered per message; writes made later do not reload it.
		/// </summary>
		private IList <DBAttachmentRecord> allattachments;
		/// <summary>
		/// Every message row, loaded on the first GetItems(SmsThread) call and reused for each
		/// later thread.
		/// </summary>
		private IList <DBSmsRecord> allmsgs;
		/// <summary>
		/// Handle rows keyed by GetHandleDictId. QueryHandle and handle inserts fill it, so
		/// repeated numbers in one update batch skip the database lookup. EndUpdate and ClearAll
		/// empty it.
		/// </summary>
		private Dictionary <string, HandleTable> idhandles = new Dictionary <string, HandleTable> ();
		#endregion

		#region Transaction
		/// <summary>
		/// Transaction started by BeginUpdate on the helper's connection and committed by
		/// EndUpdate.
		/// </summary>
		private SQLiteTransaction transaction;
		#endregion

		#region SQL Statement definitions
		/// <summary>
		/// Removes a chat's handle links, then the chat row itself. In the version 6 schema,
		/// deleting the chat also fires a trigger that drops its chat_message_join rows.
		/// </summary>
		private static readonly string[] DeleteThreadSqls = new string[]{
			"delete from chat_handle_join where chat_id=@id",
			"delete from chat where ROWID=@id"
		};

		/// <summary>
		/// The attachment delete reads message_attachment_join, so it must run before the last
		/// statement removes that message's join rows. The schema triggers on these tables can also
		/// remove orphaned handles and attachments.
		/// </summary>
		private static readonly string[] DeleteSMSSqls = new string[]{
			"delete from message where ROWID=@id",
			"delete from chat_message_join where message_id=@id",
			"delete from attachment where ROWID in (select attachment_id from message_attachment_join where message_id=@id)",
			"delete from message_attachment_join where message_id=@id"
		};

		private static readonly string[] DeleteAttachmentSqls = new string[]{
			"delete from attachment where ROWID=@id",
			"delete from message_attachment_join where attachment_id=@id"
		};

		/// <summary>
		/// Empties every message, chat, handle and attachment table, leaving the schema and
		/// _SqliteDatabaseProperties in place.
		/// </summary>
		private static readonly string[] ClearAllSqls = new string[]{
			"delete from chat",
			"delete from chat_message_join",
			"delete from chat_handle_join",
			"delete from handle",
			"delete from message",
			"delete from attachment",
			"delete from message_attachment_join"
		};

		/// <summary>
		/// ClearAll runs this only when the schema major version is 9 or above.
		/// </summary>
		private static readonly string[] ClearDeletedMsgSqls = new string[] {
			"delete from deleted_messages"
		};

		private const string SmsCountQuerySql = "select count(*) from message";
		/// <summary>
		/// From major version 8, only rows with item_type 0 are counted; GetMsgCount picks between
		/// the two statements.
		/// </summary>
		private const string SmsCountQueryIOS8Sql = "select count(*) from message where message.item_type = 0";
		//Query handle information before insert message, because there are uniq requirement for handle
		private const string SMSHandleQuerySql = "select * from handle where id=@id and service=@service or (id <> uncanonicalized_id and uncanonicalized_id=@id)";
		//Query chat information before insert message, because there are uniq requirement for chat
		private string SMSThreadsQuerySql;
		/// <summary>
		/// room_name falls back to chat_identifier when it is null or empty, so GetThreads can
		/// group one-to-one chats by the other party's identifier. Message statistics and the
		/// handle list come from the joined subqueries in SMSThreadsQueryFromSql.
		/// </summary>
		private const string SMSThreadsQueryFieldsSql = "select chat.ROWID as id, chat.properties, chat.service_name,  (case when chat.room_name is null or length(chat.room_name)=0  then chat.chat_identifier else chat.room_name  end) as room_name,  chat.account_id, chat.account_login, chat_msg_stat.msgcount, chat_msg_stat.unread_count,chat_msg_stat.lastmsgid, chat_msg_stat.text, chat_msg_stat.subject, chat_msg_stat.date, handle.number, handle.numberex ";
		/// <summary>
		/// InitSqls appends this only for schema major 7 and above, between the field list and the
		/// FROM clause.
		/// </summary>
		private const string SMSThreadsQueryFields7Sql = ", chat.display_name ";
		/// <summary>
		/// Handles of a chat are joined with ';' into number and numberex, which
		/// DBThreadRecord.Fill splits back into numbers. unread_count counts messages that are
		/// neither read nor from me. A chat with no messages gets a null msgcount and is dropped by
		/// msgcount &gt; 0. Rows come newest first by message date, then by chat ROWID.
		/// </summary>
		private const string SMSThreadsQueryFromSql = " from chat left outer join (select chat_handle_join.chat_id as chat_id, group_concat(handle.id, ';') as number, group_concat(case handle.uncanonicalized_id when null then handle.uncanonicalized_id when '' then handle.uncanonicalized_id else handle.id end,';') as numberex from chat_handle_join left outer join handle on chat_handle_join.handle_id=handle.ROWID group by chat_handle_join.chat_id) handle on chat.ROWID=handle.chat_id left outer join (select chat_message_join.chat_id, count(msg.ROWID) as msgcount, count(case when msg.is_read = 0 and msg.is_from_me = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.[subject] as subject, msg.date as date from chat_message_join left outer join message msg on msg.ROWID = chat_message_join.message_id group by chat_message_join.chat_id) chat_msg_stat on chat.ROWID = chat_msg_stat.chat_id where chat_msg_stat.msgcount > 0 order by chat_msg_stat.date desc, chat.ROWID desc";
		
		//used for search in global, same fields with other query, but no where condition, so need query all these data and sort by staff which wanted
		private const string SMSItemsQuerySql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";
		/// <summary>
		/// Same columns as the unfiltered message query but limited to item_type 0; QueryItems uses
		/// it from major version 8.
		/// </summary>
		private const string SMSItemsQueryIOS8Sql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id where message.item_type=0 ";

		//used for search in thread
		private const string SMSThreadItemsQuerySql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id where chat_message_join.chat_id=@chat_id";
		private const string SMSThreadItemsQueryIOS8Sql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id where message.item_type=0 and chat_message_join.chat_id=@chat_id";

		//message_attachment_join.message_id need corresponding to message.ROWID
		private const string SMSAttachmentQueryiOS7Sql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.transfer_name as name, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.total_bytes, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";
		/// <summary>
		/// Version 6 variant without transfer_name and total_bytes. The left join keeps attachments
		/// that no message links to, and their msg_id is null.
		/// </summary>
		private const string SMSAttachmentQueryiOS6Sql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";
		#endregion

		/// <summary>
		/// The schema triggers call delete_attachment_path and before_delete_attachment_path, and
		/// SQLite fails any statement whose trigger calls an unregistered function. So all three
		/// functions are registered once per application domain, before any instance opens a
		/// database. The lock serialises this with other registrations that use the same SyncRoot.
		/// </summary>
		static SMSDB6 () {
			// register our sqlite functions
			lock (SqliteHelper.SyncRoot) {
				SQLiteFunctionHelper.SafeRegisterFunction (typeof (read));
				SQLiteFunctionHelper.SafeRegisterFunction (typeof (delete_attachment_path));
				SQLiteFunctionHelper.SafeRegisterFunction (typeof (before_delete_attachment_path));
			}
		}

		#region Constructor and destructor

		/// <summary>
		/// Order matters. The helper must exist before CheckCreateDB queries or creates the file.
		/// InitSqls must run after it, because CheckCreateDB can change dbVersion, which decides
		/// whether display_name is selected.
		/// </summary>
		public SMSDB6 (string dbPath, Version dbVersion, bool needCheckCreateDB) {
			this.dbVersion = dbVersion;
			this.dbPath = dbPath;
			this.helper = new SqliteHelper (this.dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException);
			this.CheckCreateDB (needCheckCreateDB);
			InitSqls ();
		}

		~SMSDB6 () {
			Dispose (false);
		}

		/// <summary>
		/// Releases the helper and caches now and skips the finalizer.
		/// </summary>
		public void Dispose () {
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Only the disposing path does work: it drops the cached rows and the transaction
		/// reference and disposes the helper.
		/// </summary>
		public void Dispose (bool disposing) {
			if (disposing) {
				this.transaction = null;
				this.allattachments = null;
				this.allmsgs = null;
				helper.Dispose ();
			}
		}
		#endregion

		/// <summary>
		/// Version 6 schema, which CheckCreateDB runs on a new file when the major version is below
		/// 7. Its triggers call before_delete_attachment_path and delete_attachment_path, remove
		/// handles, attachments and messages left without links, and copy deleted message guids
		/// into deleted_messages. The last statement stores _ClientVersion 6000, which
		/// CheckCreateDB reads back as 6.0.
		/// </summary>
		private static readonly string[] create6DBSqls = new string[]{
"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
"CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
"CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER);",
"CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
"CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
"CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
"CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
"CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
"CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
"CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
"CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
"CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0);",
"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
"CREATE INDEX message_idx_date ON message(date);",
"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
"CREATE INDEX message_idx_handle ON message(handle_id, date);",
"CREATE INDEX message_idx_handle_id ON message(handle_id);",
"CREATE INDEX message_idx_other_handle ON message(other_handle);",
"CREATE INDEX message_idx_expire_state ON message(expire_state);",
"CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
"CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
"CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
"CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
"CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
"CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
"CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
"CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
"CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
"CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
"CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
"CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
"CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '1031');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '257');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '1031');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '257');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '6000');"
		};
		/// <summary>
		/// Version 7 schema, run for a new file when the major version is 7 or above. It differs
		/// from version 6 in its chat and message columns and trigger names, and it has no
		/// deleted_messages table or BEFORE DELETE attachment trigger. It stores _ClientVersion
		/// 7000, read back as 7.0.
		/// </summary>
		private static readonly string[] create7DBSqls = new string[]{
"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
"CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(old.filename); END;",
"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT);",
"CREATE INDEX chat_idx_identifier ON chat(chat_identifier);",
"CREATE INDEX chat_idx_room_name ON chat(room_name);",
"CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
"CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
"CREATE TRIGGER clean_orphaned_handles AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0);",
"CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
"CREATE INDEX message_idx_handle ON message(handle_id, date);",
"CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
"CREATE TRIGGER clean_orphaned_messages AFTER DELETE ON chat_message_join BEGIN     DELETE FROM message     WHERE (         SELECT 1 FROM chat_message_join         WHERE message_id = message.rowid         LIMIT 1     ) IS NULL; END;",
"CREATE TRIGGER update_message_roomname_cache_insert AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = new.message_id       )       WHERE         message.ROWID = new.message_id; END;",
"CREATE TRIGGER update_message_roomname_cache_delete AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = old.message_id       )       WHERE         message.ROWID = old.message_id; END;",
"CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
"CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
"CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;",
"CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;",
"CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;",
"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '7000');"
		};
		/// <summary>
		/// Decides the schema version and creates the file when needed. A missing or zero-length
		/// file counts as new. For an existing file, the last three digits of _ClientVersion become
		/// the minor and the rest the major: 7000 gives 7 and 0, and 10000 gives 10 and 0. A
		/// corrupt file is closed, deleted and then treated as new.
		/// </summary>
		private void CheckCreateDB (bool needCheckCreateDB) {
			FileInfo fileInfo = new FileInfo (this.dbPath);
			bool dbCreated = !fileInfo.Exists || fileInfo.Length == 0;
			if (!dbCreated) {
				try {
					string verCode = helper.ExecuteStringScalar ("select value from _SqliteDatabaseProperties where key='_ClientVersion'");
					// Values shorter than four characters are ignored, leaving the given dbVersion
					// in place.
					if (!string.IsNullOrEmpty (verCode) && verCode.Length >= 4) {
						Int32 major = this.dbVersion.Major;
						Int32 minor = this.dbVersion.Minor;
						// TryParse overwrites the seeded major and minor; if either part fails to
						// parse, the stored version is ignored.
						if (Int32.TryParse (verCode.Substring (0, verCode.Length - 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out major)
						&& Int32.TryParse (verCode.Substring (verCode.Length - 3, 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out minor)) {
							// dbVersion is replaced only when the stored major is at least 6,
							// differs from the given one and has minor 0.
							if (major >= 6 && major != this.dbVersion.Major && minor == 0) {
								this.dbVersion = new Version (major, minor);
							}
						}
					}
				} catch (SQLiteException e) {
					Loger.WriteLine (string.Format ("Open the db {0} error: ", this.dbPath), e);
					// Only corruption leads to recreation; any other SQLite error is logged and
					// the file is kept with the given version.
					if (e.ResultCode == SQLiteErrorCode.Corrupt) {
						dbCreated = true;
						// The connection is closed before the file is deleted, so the helper no
						// longer has it open.
						if (this.helper.Connection.State != ConnectionState.Closed)
							this.helper.Connection.Close ();
						fileInfo.Delete ();
					}
				}
			}
			if (dbCreated) {
				// When the caller passes false, a new or deleted file is left absent and no schema
				// is written.
				if (needCheckCreateDB) {
					try {
						if (!fileInfo.Directory.Exists)
							fileInfo.Directory.Create ();
						SQLiteConnection.CreateFile (this.dbPath);
						// Any major version of 7 or above gets the version 7 schema, and dbVersion
						// is reset to 7.0 to match it; lower versions get the version 6 schema and
						// 6.0.
						if (this.dbVersion.Major >= 7) {
							this.dbVersion = new Version (7, 0);
							helper.ExecuteNonQuery (create7DBSqls);
						}
						else {
							this.dbVersion = new Version (6, 0);
							helper.ExecuteNonQuery (create6DBSqls);
						}
					} catch (Exception ex) {
						// Creation failures are logged and swallowed, so the constructor still
						// completes.
						Loger.Write (ex);
                    }
				}
			}
		}

		#region override implementations
		/// <summary>
		/// Opens the helper and begins a transaction on its connection, which EndUpdate later
		/// commits.
		/// </summary>
		public void BeginUpdate () {
			this.helper.Open ();
			this.transaction = helper.Connection.BeginTransaction ();
		}

		/// <summary>
		/// Dropping the handle cache first means a rolled-back batch leaves no cached ROWIDs of
		/// undone inserts. The field is cleared before Commit so a failing commit leaves no stale
		/// transaction behind. A failed commit is rolled back and rethrown, and the transaction is
		/// disposed either way. Without a prior BeginUpdate, this only clears the cache.
		/// </summary>
		public void EndUpdate () {
			idhandles.Clear ();
			var trans = this.transaction;
			if (trans != null) {
				try {
					this.transaction = null;
					trans.Commit ();
				} catch (Exception) {
					trans.Rollback ();
					throw;
				} finally {
					trans.Dispose ();
				}
			}
		}

		/// <summary>
		/// True when the database file is present, even if it is empty.
		/// </summary>
		public bool Exists {
			get { return File.Exists (this.dbPath); }
		}

		/// <summary>
		/// Folds chats into threads by room_name, which the query fills with chat_identifier for
		/// chats without a room name. The first chat with a key becomes the record. Only records
		/// with exactly one number go into the lookup, so a later chat with the same key, such as
		/// the same number on another service, only adds its id to Ids. Group chats are never
		/// merged. Rows arrive newest first, so a merged record keeps the newest chat's fields.
		/// </summary>
		public IList <IOSThreadRecord> GetThreads () {
			var records = new List <IOSThreadRecord> ();
			var dicts = QueryThreads ();
			var dictt = new Dictionary <string, IOSThreadRecord> ();
			foreach (DBThreadRecord t in dicts) {
				// A null room_name maps to the empty string, so such single-number chats share one
				// key.
				string key = t.room_name != null ? t.room_name : String.Empty;
				IOSThreadRecord td;
				if (dictt.TryGetValue (key, out td)) {
					// contact is combined, we just add id
					td.Ids.Add (t.id);
				} else {
					var sr = new IOSThreadRecord ();
					t.Fill (sr);
					RemoveOwnNumber (sr);
					records.Add (sr);
					sr.Ids.Add (t.id);
					// Checked after RemoveOwnNumber, so the count is of the numbers that call
					// leaves.
					if (sr.numbers.Length == 1)
						dictt.Add (key, sr);
				}
			}
			return records;
		}

		/// <summary>
		/// Returns every message row, filtered to item_type 0 from version 8, as records. Unlike
		/// the per-thread overload, it queries each time and does not fill the cache.
		/// </summary>
		public IList <IOSSmsRecord> GetItems () {
			var records = new List <IOSSmsRecord> ();
			var dicts = QueryItems ();
			foreach (DBSmsRecord m in dicts) {
				var sr = new IOSSmsRecord ();
				m.Fill (sr);
				records.Add (sr);
			}
			return records;
		}

		/// <summary>
		/// Gathers messages for a possibly merged thread from the cached list. Every chat id in
		/// Record.Ids is matched, and each hit is relabelled with thread.Id so the merged thread
		/// looks like one chat. An empty Ids list is seeded with thread.Id. Messages from several
		/// chats interleave, so they are re-sorted by TimeComparer; a single chat keeps the query
		/// order.
		/// </summary>
		public IList <IOSSmsRecord> GetItems (SmsThread thread) {
			if (this.allmsgs == null)
				this.allmsgs = QueryItems ();
			var records = new List <IOSSmsRecord> ();
			if (thread.Record.Ids != null && thread.Record.Ids.Count == 0)
				thread.Record.Ids.Add (thread.Id);
			var ids = new Dictionary <Int32, Int32> ();
			foreach (var id in thread.Record.Ids)
				ids.Add (id, 0);
			foreach (var m in this.allmsgs) {
				if (ids.ContainsKey (m.chat_id)) {
					var sr = new IOSSmsRecord ();
					m.Fill (sr);
					sr.chat_id = thread.Id;
					records.Add (sr);
				}
			}
			if (thread.Record.Ids.Count > 1)
				records.Sort (TimeComparer);
			return records;
		}

		/// <summary>
		/// Loads the full attachment list once, with the version 7 or version 6 query chosen by
		/// dbVersion. It then keeps, in query order, the rows whose msg_id equals the message id;
		/// ConvertAttachments pairs these rows with the placeholders in the body.
		/// </summary>
		public IList <IOSAttachmentRecord> GetAttachments (SmsItem smsItem, string smsRootPath, bool useHashFileName) {
			if (allattachments == null) {
				if (this.dbVersion.Major >= 7)
					allattachments = QueryiOS7Attachments ();
				else
					allattachments = QueryiOS6Attachments ();
			}
			var dictNew = new List <DBAttachmentRecord> ();
			foreach (var d in allattachments)
				if (d.msg_id == smsItem.Id)
					dictNew.Add (d);
			return ConvertAttachments (smsItem, smsRootPath, useHashFileName, dictNew);
		}

		/// <summary>
		/// Sums total_bytes over all attachment rows for version 7 and above. Older versions and
		/// query errors both return 0, and the error is logged.
		/// </summary>
		public long GetTotalAttachmentSize () {
			long size = 0L;
			if (this.dbVersion.Major >= 7) {
				try {
					size = this.helper.ExecuteInt64Scalar ("select sum(total_bytes) from attachment");
				} catch (Exception ex) {
					Loger.WriteLine ("Get Total Attachment Size Error: ", ex);
				}
			}
			return size;
		}

		/// <summary>
		/// Collects the stored filename of each attachment row, skipping null and empty values. On
		/// an error it logs and returns the names read so far.
		/// </summary>
		public IList<string> GetAllAttachmentFileFullNameList () {
			var rs = new List <string> ();
			try {
				string sql = "select filename from attachment";
				using (var sr = this.helper.ExecuteReader (sql)) {
					while (sr.Read ()) {
						var s = sr.IsDBNull (0) ? null : sr.GetString (0);
						if (!string.IsNullOrEmpty (s))
							rs.Add (s);
					}
				}
			} catch (Exception ex) {
				Loger.Write (ex);
			}
			return rs;
		}
		#endregion

		private IList <IOSAttachmentRecord> ConvertAttachments (SmsItem smsItem, string smsRootPath, bool useHashFileName, IList <DBAttachmentRecord> attachmentRecords) {
			var irs = new List <IOSAttachmentRecord> ();
			if (smsItem.Body != null && attachmentRecords != null && attachmentRecords.Count > 0) {
				int numOfAttachment = 0;
				var sbText = new StringBuilder ();
				foreach (char c in smsItem.Body) {
					if (c == '\uFFFC') { // object replacement character: marks the position of an attachment
						if (sbText.Length > 0) {
							var txt = sbText.ToString ();
							var ir = new IOSAttachmentRecord ();
							var fileRecord = new DBAttachmentRecord (txt);
							fileRecord.Fill (smsItem, ir, smsRootPath, useHashFileName);
							irs.Add (ir);
							sbText.Remove (0, sbText.Length);
						}
						if (attachmentRecords != null && attachmentRecords.Count - 1 >= numOfAttachment) {
							DBAttachmentRecord dbRecord = attachmentRecords [numOfAttachment];
							var ir = new IOSAttachmentRecord ();
							dbRecord.Fill (smsItem, ir, smsRootPath, useHashFileName);
							irs.Add (ir);
						}
						// Every placeholder is counted, even one with no matching row, so the
						// index stays aligned with the row order.
						numOfAttachment++;
					} else
						sbText.Append (c);
				}
				// Text after the last placeholder is emitted as a final text record.
				if (attachmentRecords != null && attachmentRecords.Count > 0 && sbText.Length > 0) {
					var txt = sbText.ToString ();
					var ir = new IOSAttachmentRecord ();
					var fileRecord = new DBAttachmentRecord (txt);
					fileRecord.Fill (smsItem, ir, smsRootPath, useHashFileName);
					irs.Add (ir);
				}
			}
			return irs;
		}

		//for new target, use DataItemState to set opera
		private int UpdateTableByDataItem (string tableName, IRWIntIdKeyDataItem dataItem, object currentObj) {
			// Passes no original values; the helper receives only the current row object.
			return UpdateTableByDataItem (tableName, dataItem, null, currentObj);
		}

		/// <summary>
		/// After a successful insert, the new rowid is copied into dataItem.Id. The join rows that
		/// UpdateThread, UpdateMsg and UpdateAttachment write next depend on this, so the rowid
		/// read must directly follow the insert.
		/// </summary>
		private int UpdateTableByDataItem (string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj) {
			int rows = SqliteHelperHelper.UpdateTableByDataItem (helper, tableName, dataItem.ItemState, originalObj, currentObj);
			if (rows > 0 && dataItem.ItemState == DataItemState.NewlyCreated)
				dataItem.Id = GetLastInsertRowId ();
			return rows;
		}

		/// <summary>
		/// Writes a thread according to its state. For a new thread, the chat row is reused when a
		/// chat with the same guid exists and inserted otherwise, and the resulting id goes into
		/// each item's ThreadId. Each valid number becomes a cached, queried or inserted handle,
		/// linked through chat_handle_join unless the link exists. Changed threads update the chat
		/// from the original and current records; deleted ones run DeleteThreadSqls.
		/// </summary>
		public int UpdateThread (SmsThread thread) {
			int rows = 0;
			switch (thread.ItemState) {
			case DataItemState.NewlyCreated:
				thread.AddAllSmsNumbers ();
				// Building ChatTable can fill group_id, roomName, accountId and accountLogin on
				// thread.Record, so it runs before anything reads those values.
				var chatRecord = new ChatTable (thread, thread.Record);
				// The guid combines service and identifier; on a match, rows is set to 1 to report
				// success without inserting.
				object existingChatId = QueryChatByGuid (chatRecord.guid);
				if (existingChatId != null) {
					rows = 1;
					thread.Id = Convert.ToInt32 (existingChatId);
				} else
					rows = UpdateTableByDataItem ("chat", thread, chatRecord);
				foreach (SmsItem smsItem in thread.Items)
					smsItem.ThreadId = thread.Id;
				var chatHandle = new ChatHandleTable ();
				string region = thread.Owner.Device.DeviceInfo.TwoLetterRegionName;
				foreach (string number in thread.Numbers) {
					if (string.IsNullOrEmpty (number) || !TelephoneUtils.IsValidMessageNumber (number))
						continue;
					string handleId = TelephoneUtils.GetCountryCodeByRegion (region, number, true);
					// A one-number thread uses the chat's identifier instead, so the handle id
					// equals the chat_identifier written to the chat row.
					if (thread.Numbers.Length == 1 && !string.IsNullOrEmpty (chatRecord.chat_identifier))
						handleId = chatRecord.chat_identifier;
					HandleTable handle;
					var handles = QueryHandle (handleId, chatRecord.service_name);
					if (handles != null && handles.Count > 0) {
						handle = handles [0];
					} else {
						handle = new HandleTable ();
						handle.ROWID = 0;
						handle.id = handleId;
						handle.service = chatRecord.service_name;
						handle.country = region;
						// The non-canonical form is kept as uncanonicalized_id, and
						// AddHandleToDict caches both forms so later lookups by either one find
						// this row.
						handle.uncanonicalized_id = TelephoneUtils.GetCountryCodeByRegion (region, number, false);
						if (SqliteHelperHelper.UpdateTableByDataItem (helper, "handle", DataItemState.NewlyCreated, handle) > 0) {
							handle.ROWID = GetLastInsertRowId ();
							AddHandleToDict (handle);
						}
					}
					// A ROWID of 0 means the insert reported no rows, so no link is written.
					if (handle.ROWID != 0) {
						chatHandle.chat_id = thread.Id;
						chatHandle.handle_id = handle.ROWID;
						// chat_handle_join is UNIQUE on (chat_id, handle_id), so an existing link
						// is checked first instead of inserting a duplicate.
						if (!IsChatHandleExist (chatHandle.chat_id, chatHandle.handle_id))
							SqliteHelperHelper.UpdateTableByDataItem (helper, "chat_handle_join", DataItemState.NewlyCreated, chatHandle);
					}
				}
				break;
			case DataItemState.DirtyBreak:
				thread.AddAllSmsNumbers ();
				var chatRecordO = new ChatTable (thread, thread.OriginalRecord);
				var chatRecordT = new ChatTable (thread, thread.Record);
				rows = UpdateTableByDataItem ("chat", thread, chatRecordO, chatRecordT);
				break;
			case DataItemState.Deleted:
				return DeleteThread (thread);
			}
			return rows;
		}

		/// <summary>
		/// Any query error counts as no existing link, so the caller goes on to insert it.
		/// </summary>
		private bool IsChatHandleExist (Int32 chatId, Int32 handleId) {
			try {
				return Convert.ToInt32 (this.helper.ExecuteScalar ("select count(*) from chat_handle_join where chat_id=@chat_id and handle_id=@handle_id", new SQLiteParameter ("@chat_id", (object) chatId), new SQLiteParameter ("@handle_id", (object) handleId))) > 0;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Writes one message according to its state. For a new message, the handle id is the
		/// canonical number, or the thread's ChatIdentifier for a one-number thread. A handle is
		/// reused from the cache or the database, or inserted. After the message insert sets
		/// item.Id, a chat_message_join row ties the message to the thread. Changed messages update
		/// from the original and current records; deleted ones run DeleteSMSSqls.
		/// </summary>
		public int UpdateMsg (SmsItem item) {
			int rows = 0;
			switch (item.ItemState) {
			case DataItemState.NewlyCreated:
				string region = item.Thread.Owner.Device.DeviceInfo.TwoLetterRegionName;
				string handleId = TelephoneUtils.GetCountryCodeByRegion (region, item.Number, true);
				if (item.Thread.Numbers.Length == 1 && !string.IsNullOrEmpty (item.Thread.ChatIdentifier))
					handleId = item.Thread.ChatIdentifier;
				HandleTable handle = null;
				// Every type other than iMessage is stored under the SMS service.
				string service = item.SmsType != SmsType.iMessage ? "SMS" : "iMessage";
				// With no handle id, the message keeps the handle_id from its record.
				if (!string.IsNullOrEmpty (handleId)) {
					var handles = QueryHandle (handleId, service);
					if (handles != null && handles.Count > 0) {
						handle = handles [0];
					} else {
						handle = new HandleTable ();
						handle.ROWID = 0;
						handle.id = handleId;
						handle.service = service;
						handle.country = region;
						handle.uncanonicalized_id = TelephoneUtils.GetCountryCodeByRegion (region, item.Number, false);
						if (SqliteHelperHelper.UpdateTableByDataItem (helper, "handle", DataItemState.NewlyCreated, handle) > 0) {
							handle.ROWID = GetLastInsertRowId ();
							AddHandleToDict (handle);
						}
						// Only a handle created here gets a chat_handle_join row, and only when
						// ThreadId is already set; reused handles are not linked again.
						if (handle.ROWID != 0 && item.ThreadId != 0) {
							var chatHandle = new ChatHandleTable ();
							chatHandle.chat_id = item.ThreadId;
							chatHandle.handle_id = handle.ROWID;
							if (!IsChatHandleExist (chatHandle.chat_id, chatHandle.handle_id))
								SqliteHelperHelper.UpdateTableByDataItem (helper, "chat_handle_join", DataItemState.NewlyCreated, chatHandle);
						}
					}
				}
				var messageRecord = new MessageTable (item, item.Record);
				if (handle != null)
					messageRecord.handle_id = handle.ROWID;
				rows = UpdateTableByDataItem ("message", item, messageRecord);
				if (rows > 0) {
					var chatMessage = new ChatMesageTable ();
					// Uses item.Thread.Id rather than item.ThreadId, together with item.Id, which
					// the insert above has just set.
					chatMessage.chat_id = item.Thread.Id;
					chatMessage.message_id = item.Id;
					SqliteHelperHelper.UpdateTableByDataItem (helper, "chat_message_join", DataItemState.NewlyCreated, chatMessage);
				}
				break;
			case DataItemState.DirtyBreak:
				var messageRecordO = new MessageTable (item, item.OriginalRecord);
				var messageRecordT = new MessageTable (item, item.Record);
				rows = UpdateTableByDataItem ("message", item, messageRecordO, messageRecordT);
				break;
			case DataItemState.Deleted:
				return DeleteSms (item);
			}
			return rows;
		}

		/// <summary>
		/// Location attachments report one row written but store nothing. Other new attachments
		/// insert an attachment row, then a message_attachment_join row pointing at
		/// attach.SmsItem.Id, so the message must be written first. Changed attachments rewrite the
		/// row from the current record alone; deleted ones run DeleteAttachmentSqls.
		/// </summary>
		public int UpdateAttachment (Attachment attach) {
			int rows = 0;
			switch (attach.ItemState) {
			case DataItemState.NewlyCreated:
				// location type attachments are not stored
				if (attach.MediaType == MediaType.Location) {
					rows = 1;
				} else {
					var attachRecord = new AttachmentTable (attach);
					rows = UpdateTableByDataItem ("attachment", attach, attachRecord);
					if (rows > 0) {
						var messageAttachment = new MessageAttachmentTable ();
						messageAttachment.message_id = attach.SmsItem.Id;
						messageAttachment.attachment_id = attach.Id;
						SqliteHelperHelper.UpdateTableByDataItem (helper, "message_attachment_join", DataItemState.NewlyCreated, messageAttachment);
					}
				}
				break;
			case DataItemState.DirtyBreak:
				var attachRecordO = new AttachmentTable (attach);
				rows = UpdateTableByDataItem ("attachment", attach, attachRecordO);
				break;
			case DataItemState.Deleted:
				return DeleteAttachment (attach);
			}
			return rows;
		}

		/// <summary>
		/// Empties the in-memory caches in place and deletes all message data. It returns the
		/// summed row counts the delete statements report, and clears deleted_messages only from
		/// major version 9.
		/// </summary>
		public int ClearAll () {
			if (allattachments != null)
				this.allattachments.Clear ();
			if (allmsgs != null)
				this.allmsgs.Clear ();
			idhandles.Clear ();
			int rows = helper.ExecuteNonQuery (ClearAllSqls);
			if (this.dbVersion.Major >= 9) {
				rows += helper.ExecuteNonQuery (ClearDeletedMsgSqls);
			}
			return rows;
		}

		private int DeleteThread (SmsThread thread) {
			var parameter = new SQLiteParameter ("@id", DbType.Int32);
			parameter.Value = thread.Id;
			return helper.ExecuteNonQuery (DeleteThreadSqls, parameter);
		}

		private int DeleteSms (SmsItem smsItem) {
			var parameter = new SQLiteParameter ("@id", DbType.Int32);
			parameter.Value = smsItem.Id;
			return helper.ExecuteNonQuery (DeleteSMSSqls, parameter);
		}

		/// <summary>
		/// Binds the attachment id for both statements of DeleteAttachmentSqls.
		/// </summary>
		private int DeleteAttachment (Attachment attachment) {
			var parameter = new SQLiteParameter ("@id", DbType.Int32);
			parameter.Value = attachment.Id;
			return helper.ExecuteNonQuery (DeleteAttachmentSqls, parameter);
		}

		/// <summary>
		/// Counts item_type 0 messages from version 8, and all messages before that.
		/// </summary>
		public int GetMsgCount () {
			string sql = SmsCountQuerySql;
			if (this.dbVersion.Major >= 8) {
				sql = SmsCountQueryIOS8Sql;
			}
			return Convert.ToInt32 (helper.ExecuteScalar (sql));
		}

		//a handle may have identity and uncanonicalized_id, so add both into dictionary
		private static string GetHandleDictId (string service, string id) {
			// Cache key made of service and id joined by ";-;"; service SMS with id +100 gives
			// "SMS;-;+100".
			return service + ";-;" + id;
		}

		/// <summary>
		/// Stores the handle under its id and, when different and non-empty, under its
		/// uncanonicalized_id too, so a lookup by either form finds the same row. A later handle
		/// with the same key replaces the earlier one.
		/// </summary>
		private void AddHandleToDict (HandleTable handle) {
			idhandles [GetHandleDictId (handle.service, handle.id)] = handle;
			if (!string.IsNullOrEmpty (handle.uncanonicalized_id) && handle.uncanonicalized_id != handle.id) {
				idhandles [GetHandleDictId (handle.service, handle.uncanonicalized_id)] = handle;
			}
		}

		/// <summary>
		/// Checks the cache first and returns a one-element list on a hit. On a miss, it runs
		/// SMSHandleQuerySql, which matches by id and service or by an uncanonicalized_id that
		/// differs from the row's id, and caches every row returned. Callers take the first row, so
		/// when several match, the database order decides.
		/// </summary>
		private IList <HandleTable> QueryHandle (string id, string service) {
			IList <HandleTable> rs;
			HandleTable hTemp;
			string dictId = GetHandleDictId (service, id);
			if (idhandles.TryGetValue (dictId, out hTemp)) {
				rs = new List <HandleTable> ();
				rs.Add (hTemp);
			} else {
				rs = helper.ExecuteDataList <HandleTable> (SMSHandleQuerySql, new SQLiteParameter ("@id", id), new SQLiteParameter ("@service", service));
				if (rs != null && rs.Count > 0) {
					foreach (var item in rs) {
						AddHandleToDict (item);
					}
				}
			}
			return rs;
		}

		/// <summary>
		/// Returns the ROWID of the chat with this guid; UpdateThread treats null as not found.
		/// </summary>
		private object QueryChatByGuid (string guid) {
			return this.helper.ExecuteScalar ("select ROWID from chat where guid=@guid", new SQLiteParameter ("@guid", guid));
		}

		/// <summary>
		/// Runs the statement InitSqls assembled for the current dbVersion, so InitSqls must have
		/// run first.
		/// </summary>
		private IList <DBThreadRecord> QueryThreads () {
			return this.helper.ExecuteDataList <DBThreadRecord> (SMSThreadsQuerySql);
		}

		/// <summary>
		/// Picks the item_type-filtered query from version 8.
		/// </summary>
		private IList <DBSmsRecord> QueryItems () {
			string sql = SMSItemsQuerySql;
			if (this.dbVersion.Major >= 8) {
				sql = SMSItemsQueryIOS8Sql;
			}
			return helper.ExecuteDataList <DBSmsRecord> (sql);
		}

		private IList <DBSmsRecord> QueryItems (int threadId) {
			string sql = SMSThreadItemsQuerySql;
			if (this.dbVersion.Major >= 8) {
				sql = SMSThreadItemsQueryIOS8Sql;
			}
			return helper.ExecuteDataList <DBSmsRecord> (sql, new SQLiteParameter ("@chat_id", threadId));
		}


		/// <summary>
		/// Version 7 query, which also returns transfer_name as name and total_bytes.
		/// </summary>
		private IList <DBAttachmentRecord> QueryiOS7Attachments () {
			return helper.ExecuteDataList <DBAttachmentRecord> (SMSAttachmentQueryiOS7Sql);
		}

		/// <summary>
		/// Version 6 query, without name and total_bytes.
		/// </summary>
		private IList <DBAttachmentRecord> QueryiOS6Attachments () {
			return helper.ExecuteDataList <DBAttachmentRecord> (SMSAttachmentQueryiOS6Sql);
		}

		/// <summary>
		/// The rowid is 64-bit and unchecked keeps only its low 32 bits, so 4294967297 would become
		/// 1 instead of throwing.
		/// </summary>
		private Int32 GetLastInsertRowId () {
			return unchecked((Int32)helper.GetLastInsertRowId ());
		}

		/// <summary>
		/// Builds the thread query; display_name is selected only from major 7, and otherwise
		/// DBThreadRecord.display_name is not read from the database.
		/// </summary>
		private void InitSqls () {
			if (this.dbVersion.Major >= 7) {
				SMSThreadsQuerySql = SMSThreadsQueryFieldsSql + SMSThreadsQueryFields7Sql + SMSThreadsQueryFromSql;
			} else {
				SMSThreadsQuerySql = SMSThreadsQueryFieldsSql + SMSThreadsQueryFromSql;
			}
		}

		/// <summary>
		/// Returns its single argument as an Int32, or 33 when called without arguments.
		/// </summary>
		[SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class read : SQLiteFunction {
			public override object Invoke (object[] args) {
				if (args.Length < 1)
					return 33;
				return Convert.ToInt32 (args [0]);
			}
		}

		/// <summary>
		/// Backs the attachment delete triggers. It returns the filename argument as a string, or
		/// an empty string with no argument, and does not touch the file system itself.
		/// </summary>
		[SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class delete_attachment_path : SQLiteFunction {
			public override object Invoke (object[] args) {
				if (args.Length < 1)
					return String.Empty;
				return Convert.ToString (args [0]);
			}
		}

		/// <summary>
		/// The version 6 BEFORE DELETE trigger calls this with the attachment ROWID and guid, and
		/// the ROWID lands in chatId. It returns true only when that value converts to a positive
		/// integer and the guid's text is non-empty, and false on a conversion failure. The
		/// trigger's SELECT discards the result, so it never blocks a delete.
		/// </summary>
		[SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
		public class before_delete_attachment_path : SQLiteFunction {
			public override object Invoke (object[] args) {
				Boolean b = true;
				if (args.Length < 2)
					return false;
				try {
					int chatId = Convert.ToInt32 (args [0]);
					if (String.IsNullOrEmpty (args [1].ToString ()) || chatId <= 0)
						b = false;
				} catch {
					b = false;
				}
				return b;
			}
		}

		/// <summary>
		/// Row shape of the thread query; field names match the column aliases of
		/// SMSThreadsQuerySql.
		/// </summary>
		internal class DBThreadRecord {
			[Obfuscation]
			public int id;
			[Obfuscation]
			public string room_name;
			[Obfuscation]
			public string service_name;
			[Obfuscation]
			public int msgcount;
			[Obfuscation]
			public int unread_count;
			[Obfuscation]
			public int lastmsgid;
			[Obfuscation]
			public byte[] properties;
			[Obfuscation]
			public string number;
			[Obfuscation]
			public string numberex;
			[Obfuscation]
			public string text;
			[Obfuscation]
			public string subject;
			[Obfuscation]
			public long date;
			[Obfuscation]
			public string account_id;
			[Obfuscation]
			public string account_login;
			[Obfuscation]
			public string group_id;
			[Obfuscation]
			public string display_name;

			/// <summary>
			/// Copies the row into a thread record. Dates go through DateTimeFrom2001, a thread
			/// counts as read when it has no unread messages, ismadrid is a case-insensitive match
			/// on "iMessage", and numbers prefer the ';'-separated numberex over number. When the
			/// chat has no message date but its properties plist holds
			/// CKPlaceholderTimeSince1970Property, that value becomes the time; ChatTable writes
			/// this key.
			/// </summary>
			public void Fill (IOSThreadRecord record) {
				record.id = this.id;
				record.msgcount = this.msgcount;
				record.unreadcount = this.unread_count;
				record.snippet = this.text;
				record.ismadrid = string.Equals (this.service_name, "iMessage", StringComparison.CurrentCultureIgnoreCase);
				record.time = DateTimeUtils.DateTimeFrom2001 (this.date);
				record.read = this.unread_count == 0;
				if (!string.IsNullOrEmpty (this.numberex))
					record.numbers = this.numberex.Split (new char[]{ ';' });
				else if (!string.IsNullOrEmpty (this.number))
					record.numbers = this.number.Split (new char[]{ ';' });
				record.roomName = this.room_name;
				record.accountId = this.account_id;
				record.accountLogin = this.account_login;
				record.group_id = this.group_id;
				record.displayname = this.display_name;
				if (this.properties != null) {
					var plist = ZALRELIN.Serialization.NSPropertyList.FromData (this.properties);
					if (plist.ContectType == ZALRELIN.Serialization.NSDataType.Dictionary) {
						var dict = plist.ContentDict;
						var startDate = dict.TryGetValue ("CKPlaceholderTimeSince1970Property", 0d);
						if (this.date == 0 && startDate != 0d) {
							record.time = DateTimeUtils.DateTimeFrom1970 (startDate);
						}
					}
				}
			}
		}

		/// <summary>
		/// Row shape of the message queries. chat_id comes from chat_message_join, and number and
		/// numberex come from the sender's handle.
		/// </summary>
		internal class DBSmsRecord {
			[Obfuscation]
			public int chat_id;
			[Obfuscation]
			public int id;
			[Obfuscation]
			public string guid;
			[Obfuscation]
			public string subject;
			[Obfuscation]
			public string text;
			[Obfuscation]
			public string number;
			[Obfuscation]
			public string numberex;
			[Obfuscation]
			public string account;
			[Obfuscation]
			public string service;
			[Obfuscation]
			public long date;
			[Obfuscation]
			public long date_read;
			[Obfuscation]
			public long date_delivered;
			[Obfuscation]
			public bool is_read;
			[Obfuscation]
			public int error;
			[Obfuscation]
			public int flags;
			[Obfuscation]
			public bool is_from_me;
			[Obfuscation]
			public bool is_sent;
			[Obfuscation]
			public byte[] attributedBody;
			[Obfuscation]
			public byte[] attachmentInfo;

			/// <summary>
			/// numberex, the handle's uncanonicalized_id, is used over id when non-empty. A message
			/// from me that was sent is sent; one with a non-zero error is sendFailed; one with
			/// neither leaves the record's default; any other row is received. Only service
			/// "iMessage" maps to iMessage; SMS, null and any other string map to normal.
			/// </summary>
			public void Fill (IOSSmsRecord record) {
				record.chat_id = this.chat_id;
				record.id = this.id;
				record.guid = this.guid;
				record.subject = this.subject;
				record.text = this.text;
				if (!String.IsNullOrEmpty (this.numberex)) {
					record.number = this.numberex;
				}
				else {
					record.number = this.number;
				}
				record.read = this.is_read;
				record.error = this.error;
				record.attributedBody = this.attributedBody;
				record.deliveredTime = DateTimeUtils.DateTimeFrom2001 (this.date_delivered);
				record.readTime = DateTimeUtils.DateTimeFrom2001 (this.date_read);
				record.time = DateTimeUtils.DateTimeFrom2001 (this.date);
				if (this.is_from_me) {
					if (this.is_sent) {
						record.sendstate = SmsSendState.sent;
					} else if (this.error != 0) {
						record.sendstate = SmsSendState.sendFailed;
					}
				} else
					record.sendstate = SmsSendState.received;
				switch (this.service) {
				case "SMS":
					record.smstype = SmsType.normal;
					break;
				case "iMessage":
					record.smstype = SmsType.iMessage;
					break;
					// otherwise, there is no service
				default:
					record.smstype = SmsType.normal;
					break;
				}
			}
		}

		/// <summary>
		/// Attachment row built from an Attachment for inserts and updates; field names match the
		/// attachment table columns.
		/// </summary>
		internal class AttachmentTable {
			[Obfuscation]
			public int ROWID;
			[Obfuscation]
			public string guid;
			[Obfuscation]
			public long created_date;
			[Obfuscation]
			public long start_date;
			[Obfuscation]
			public String filename;
			[Obfuscation]
			public String uti;
			[Obfuscation]
			public String mime_type;
			[Obfuscation]
			public int transfer_state;
			[Obfuscation]
			public int is_outgoing;
			[Obfuscation]
			public byte[] user_info;
			[Obfuscation]
			public String transfer_name;
			[Obfuscation]
			public long total_bytes;

			/// <summary>
			/// Times are converted with ToEpoch2001. A path under /var/mobile/ is stored relative
			/// to ~/, so /var/mobile/Library/x is passed on as ~/ combined with Library/x. uti
			/// comes from the MIME type, else from the extension, else stays null. total_bytes
			/// falls back to the local file size when the record has none.
			/// </summary>
			public AttachmentTable (Attachment attach) {
				var record = attach.Record;
				ROWID = record.id;
				guid = record.guid;
				created_date = (long) DateTimeUtils.ToEpoch2001 (record.createTime);
				start_date = (long) DateTimeUtils.ToEpoch2001 (record.modifiedTime);
				filename = record.path;
				if (!String.IsNullOrEmpty (filename) && filename.StartsWith ("/var/mobile/")) {
					filename = UnixPath.Combine ("~/", filename.Substring ("/var/mobile/".Length));
				}
				transfer_name = record.text;
				if (!String.IsNullOrEmpty (record.mimeType))
					uti = MimeTypes.UTIByMimeType (record.mimeType);
				else if (!String.IsNullOrEmpty (record.extension))
					uti = MimeTypes.UTIByExtension (record.extension);
				mime_type = record.mimeType;
				transfer_state = 5;
				is_outgoing = 0;
				total_bytes = record.fileSize;
				if (total_bytes == 0)
					total_bytes = attach.LocalFileSize;
			}
		}

		/// <summary>
		/// Chat row built from a thread for inserts and updates. Constructing it also writes
		/// generated values back onto the record and may set thread.IsMadrid.
		/// </summary>
		[XmlRoot("chat")]
		internal class ChatTable {
			[Obfuscation]
			public int ROWID;
			[Obfuscation]
			public string guid;
			[Obfuscation]
			public int style;
			[Obfuscation]
			public int state;
			[Obfuscation]
			public string account_id;
			[Obfuscation]
			public byte[] properties;
			[Obfuscation]
			public string chat_identifier;
			[Obfuscation]
			public string service_name;
			[Obfuscation]
			public string room_name;
			[Obfuscation]
			public string account_login;
			[Obfuscation]
			public int is_archived;
			[Obfuscation]
			public string last_addressed_handle;
			[Obfuscation]
			public string display_name;
			[Obfuscation]
			public string group_id;

			/// <summary>
			/// Without telephony, the chat is always iMessage. An SMS chat with no account login
			/// gets one: a single number of digits and '+' gives "P:" plus the number, as in
			/// "P:+100". Any other single value gives "E:" plus that value, and several numbers
			/// give "E:". The owner's CheckAddAccount and CheckAddAccountLogin then set the stored
			/// account_id and login, which are copied back to the record.
			/// </summary>
			public ChatTable (SmsThread thread, IOSThreadRecord record) {
				ROWID = record.id;
				this.room_name = record.roomName;
				if (string.IsNullOrEmpty (record.group_id))
					record.group_id = Guid.NewGuid ().ToString ().ToUpper ();
				this.group_id = record.group_id;
				var ismadrid = thread.IsMadrid;
				var deviceInfo = thread.Owner.Device.DeviceInfo;
				if (!deviceInfo.TelephonyCapability) {
					ismadrid = true;
					thread.IsMadrid = true;
				}
				state = 3;
				is_archived = 0;
				this.account_id = record.accountId;
				this.account_login = record.accountLogin;
				if (!ismadrid && string.IsNullOrEmpty (this.account_login)) {
					if (record.numbers.Length == 1) {
						var n = record.numbers [0];
						if (Regex.IsMatch (n, "^[0-9+]*$")) {
							this.account_login = "P:" + n;
						} else {
							this.account_login = "E:" + n;
						}
					} else
						this.account_login = "E:";
				}
				record.accountId = this.account_id = thread.Owner.CheckAddAccount (this.account_login, ismadrid);
				record.accountLogin = this.account_login = thread.Owner.CheckAddAccountLogin (this.account_login, ismadrid);
				// iMessage chats also record the login as last_addressed_handle.
				if (ismadrid) {
					service_name = "iMessage";
					this.last_addressed_handle = this.account_login;
				}
				else
					service_name = "SMS";
				
				// More than one number makes a group chat keyed by room name, with guid
				// "<service>;+;<room>". One number or none makes a one-to-one chat keyed by the
				// canonical number, with guid "<service>;-;<number>". UpdateThread looks chats up
				// by this guid.
				if (record.numbers != null && record.numbers.Length > 1) {
					style = 43; // group chat
					if (string.IsNullOrEmpty (record.roomName)) {
						// chatxxxxxxxxxxxxxxxxx
						byte[] by = new byte[8];
						// Eight random bytes read as an unsigned 64-bit value are printed with at
						// least 17 digits, and the first 21 characters are kept, giving "chat"
						// plus 17 digits; the value 123 gives "chat00000000000000123".
						new Random (Guid.NewGuid ().GetHashCode ()).NextBytes (by);
						record.roomName = string.Format (NumberFormatInfo.InvariantInfo, "chat{0:d17}", BitConverter.ToUInt64 (by, 0)).Substring (0, 21);
					}
					this.chat_identifier = record.roomName;
					this.room_name = record.roomName;
					this.guid = string.Format ("{0};+;{1}", service_name, record.roomName);
					// The placeholder time is stored only when the thread has a time;
					// DBThreadRecord.Fill uses it when the chat has no message date.
					if (thread.Time != DateTime.MinValue) {
						var plist = new ZALRELIN.Serialization.NSDictionary ();
						plist.Add ("CKPlaceholderTimeSince1970Property", (double) DateTimeUtils.ToEpoch1970 (thread.Time));
						this.properties = ZALRELIN.Serialization.PListHelper.ToPlist (plist);
					}
				}
				else {
					style = 45;
					string number = String.Empty;
					if (record.numbers != null && record.numbers.Length > 0) {
						number = record.numbers [0];
					}
					string countryCode = TelephoneUtils.GetCountryCodeByRegion (thread.Owner.Device.DeviceInfo.TwoLetterRegionName, number, true);
					this.chat_identifier = countryCode;
					this.guid = string.Format ("{0};-;{1}", service_name, countryCode);
					// One-to-one chats always get a properties plist holding a previous-accounts
					// dictionary, which maps the service name to account_id, plus the placeholder
					// time.
					var plist = new ZALRELIN.Serialization.NSDictionary ();
					var plist2 = new ZALRELIN.Serialization.NSDictionary ();
					plist.Add ("CKChatPreviousAccountsDictionaryKey", plist2);
					plist.Add ("CKPlaceholderTimeSince1970Property", (double) DateTimeUtils.ToEpoch1970 (thread.Time));
					plist2.Add (this.service_name, this.account_id);
					this.properties = ZALRELIN.Serialization.PListHelper.ToPlist (plist);
				}
			}
		}

		/// <summary>
		/// Handle row; field names match the handle table columns, and ROWID stays 0 until an
		/// insert succeeds.
		/// </summary>
		internal class HandleTable {
			[Obfuscation]
			public int ROWID;
			[Obfuscation]
			public string id;
			[Obfuscation]
			public string country;
			[Obfuscation]
			public string service;
			[Obfuscation]
			public string uncanonicalized_id;
		}

		/// <summary>
		/// Message row built from an SmsItem; field names match the message table columns.
		/// </summary>
		internal class MessageTable {
			[Obfuscation]
			public int ROWID;
			[Obfuscation]
			public string guid;
			[Obfuscation]
			public string text;
			[Obfuscation]
			public int replace;
			[Obfuscation]
			public string service_center;
			[Obfuscation]
			public int handle_id;
			[Obfuscation]
			public string subject;
			[Obfuscation]
			public string country;
			[Obfuscation]
			public byte[] attributedBody;
			[Obfuscation]
			public int version;
			[Obfuscation]
			public int type;
			[Obfuscation]
			public string service;
			[Obfuscation]
			public string account;
			[Obfuscation]
			public string account_guid;
			[Obfuscation]
			public int error;
			[Obfuscation]
			public long date;
			[Obfuscation]
			public long date_read;
			[Obfuscation]
			public long date_delivered;
			[Obfuscation]
			public int is_delivered;
			[Obfuscation]
			public int is_finished;
			[Obfuscation]
			public int is_emote;
			[Obfuscation]
			public int is_from_me;
			[Obfuscation]
			public int is_empty;
			[Obfuscation]
			public int is_delayed;
			[Obfuscation]
			public int is_auto_reply;
			[Obfuscation]
			public int is_prepared;
			[Obfuscation]
			public int is_read;
			[Obfuscation]
			public int is_system_message;
			[Obfuscation]
			public int is_sent;
			[Obfuscation]
			public int has_dd_results;
			[Obfuscation]
			public int is_service_message;
			[Obfuscation]
			public int is_forward;
			[Obfuscation]
			public int was_downgraded;
			[Obfuscation]
			public int is_archive;
			[Obfuscation]
			public int cache_has_attachments;
			[Obfuscation]
			public string cache_roomnames;
			[Obfuscation]
			public int was_data_detected;
			[Obfuscation]
			public int was_deduplicated;
			[Obfuscation]
			public int is_audio_message;
			[Obfuscation]
			public int is_played;
			[Obfuscation]
			public int date_played;
			[Obfuscation]
			public int item_type;
			[Obfuscation]
			public int other_handle;
			[Obfuscation]
			public string group_title;
			[Obfuscation]
			public int group_action_type;
			[Obfuscation]
			public int share_status;
			[Obfuscation]
			public int share_direction;
			[Obfuscation]
			public int is_expirable;
			[Obfuscation]
			public int expire_state;
			[Obfuscation]
			public int message_action_type;
			[Obfuscation]
			public int message_source;

			/// <summary>
			/// Builds the row and writes generated values back to the record: an uppercase guid
			/// when none exists, and the current local time as the read time of a read message that
			/// lacks one. error is 4 for failed, interrupted, queued and unknown states and 0
			/// otherwise. is_from_me is 0 only for received messages. is_delivered is set when the
			/// record is sent or the item is delivered. Empty account fields fall back to the
			/// owner's global account for the chosen service.
			/// </summary>
			public MessageTable (SmsItem item, IOSSmsRecord record) {
				ROWID = record.id;
				if (string.IsNullOrEmpty (record.guid))
					record.guid = Guid.NewGuid().ToString().ToUpper();
				this.guid = record.guid;
				this.text = record.text;
				this.subject = record.subject;
				this.date = (long) DateTimeUtils.ToEpoch2001 (item.Time);
				if (record.read && record.readTime == DateTime.MinValue)
					record.readTime = DateTime.Now;
				this.date_read = (long) DateTimeUtils.ToEpoch2001 (record.readTime);
				this.date_delivered = (long) DateTimeUtils.ToEpoch2001 (record.deliveredTime);
				this.version = 10;
				this.error = record.sendstate == SmsSendState.sendFailed || record.sendstate == SmsSendState.sendInterrupted || record.sendstate == SmsSendState.queued || record.sendstate == SmsSendState.unknown ? 4 : 0;
				this.is_finished = 1;
				this.was_data_detected = 1;
				this.is_sent = record.sendstate == SmsSendState.sent ? 1 : 0; // is_sent will be set only when the message is finished sending
				this.is_read = record.read ? 1 : 0;
				this.is_from_me = record.sendstate == SmsSendState.received ? 0 : 1;
				this.is_delivered = record.sendstate == SmsSendState.sent || item.SendState == SmsSendState.delivered ? 1 : 0;
				this.has_dd_results = 0;
				this.handle_id = record.handle_id;
				IOSDeviceInfo deviceInfo = item.Thread.Owner.Device.DeviceInfo;
				this.country = deviceInfo.TwoLetterRegionName;
				// Devices without telephony force the record to iMessage before the service is
				// chosen.
				if (!deviceInfo.TelephonyCapability) {
					record.smstype = SmsType.iMessage;
				}
				if (record.smstype == SmsType.iMessage) {
					this.service = "iMessage";
					this.account = item.Thread.Record.accountLogin;
					this.account_guid = item.Thread.Record.accountId;
					if (string.IsNullOrEmpty (this.account))
						this.account = item.Thread.Owner.giMsgAccount_login;
					if (string.IsNullOrEmpty (this.account_guid))
						this.account_guid = item.Thread.Owner.giMsgAccount_id;
				}
				else {
					this.service = "SMS";
					this.account = item.Thread.Record.accountLogin;
					this.account_guid = item.Thread.Record.accountId;
					if (string.IsNullOrEmpty (this.account))
						this.account = item.Thread.Owner.gSMSAccount_login;
					if (string.IsNullOrEmpty (this.account_guid))
						this.account_guid = item.Thread.Owner.gSMSAccount_id;
				}
				this.attributedBody = record.attributedBody; // this line of code MUST NOT change the position. It MUST after assgining values to this.account and this.account_guid.
				this.cache_has_attachments = item.Attachments.Count > 0 ? 1 : 0;
				// When the message has attachments and its text has no U+FFFC, the text is rebuilt
				// in attachment order: the title of each non-file attachment and one U+FFFC per
				// file, the layout ConvertAttachments splits when reading. An attributedBody for
				// the attachments is generated only when none was supplied.
				if (this.cache_has_attachments != 0) {
					if (this.text == null || this.text.IndexOf ('\uFFFC') < 0) {
						StringBuilder sb = new StringBuilder ();
						foreach (Attachment attach in item.Attachments) {
							if (!attach.IsFile) {
								sb.Append (attach.Title);
							} else {
								sb.Append ('\uFFFC');
							}
						}
						this.text = sb.ToString ();
					}
					if (this.attributedBody == null) {
						this.attributedBody = SMSUtils.GenerateAttachmentAttributedBody (item.Attachments);
					}
				}
				// A message still without a body gets one archived from the record's own text, not
				// from the text rebuilt above.
				if (this.attributedBody == null && !string.IsNullOrEmpty (record.text)) {
					var arr = new NSArchiver ();
					arr.Add (record.text);
					this.attributedBody = arr.GetAttributeBody;
				}
			}
		}

		/// <summary>
		/// Link row for chat_message_join; field names match its columns.
		/// </summary>
		internal class ChatMesageTable {
			[Obfuscation]
			public int chat_id;
			[Obfuscation]
			public int message_id;
		}

		/// <summary>
		/// Link row for chat_handle_join; field names match its columns.
		/// </summary>
		internal class ChatHandleTable {
			[Obfuscation]
			public int chat_id;
			[Obfuscation]
			public int handle_id;
		}

		/// <summary>
		/// Link row for message_attachment_join; field names match its columns.
		/// </summary>
		public class MessageAttachmentTable {
			[Obfuscation]
			public int message_id;
			[Obfuscation]
			public int attachment_id;
		}
	}
}
