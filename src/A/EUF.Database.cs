/*
 * Reads and writes a SQLite message store whose queries and statements vary with the major number
 * of iosVersion. Reads load whole tables once into lazy caches and then filter them in memory per
 * chat or per message. GB drops those caches and runs the cleanup batches. Writes go through DB,
 * EB and FB, which dispatch on each item's state to delete, update or insert. After an insert they
 * read back the new row id so link rows can be written, which means a chat must be saved before
 * its messages. Handle lookups go through handleCache, which KB and GB clear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using ZALRELIN.Device;
using A;

namespace A
{
	internal sealed partial class EUF : BTF, IDisposable
	{
		/// <summary>
		/// The Major part selects the code path: 7 and up for the newer chat and attachment queries
		/// and for IB, 8 and up for the V8 message queries and Z, 9 and up for the extra cleanup,
		/// and 10 and up for the newer base message query.
		/// </summary>
		private Version iosVersion;
		private string databasePath;
		private ZKK database;
		/// <summary>
		/// CB loads this on first use and GB and LB reset it to null, so a GB call makes the next
		/// CB reread the table.
		/// </summary>
		private IList<CTF> attachments;
		/// <summary>
		/// Has the same lifecycle, serving BB(AYF); the parameterless BB ignores this cache and
		/// always queries.
		/// </summary>
		private IList<TTF> messages;
		/// <summary>
		/// KB commits and releases it; LB only drops the reference.
		/// </summary>
		private SQLiteTransaction transaction;

		/// <summary>
		/// Each batch runs as one database.I call, with the single id parameter bound by the delete
		/// methods; the static constructor fills all of them.
		/// </summary>
		private static readonly string[] deleteChatStatements;
		private static readonly string[] deleteMessageStatements;
		private static readonly string[] deleteAttachmentStatements;
		/// <summary>
		/// GB runs this batch; extraCleanupStatements is added only on version 9 and up.
		/// </summary>
		private static readonly string[] cleanupStatements;
		private static readonly string[] extraCleanupStatements;

		private const string MessageCountSql = "select count(*) from message";

		/// <summary>
		/// Counts the same rows, restricted to those whose item_type is 0.
		/// </summary>
		private const string ItemMessageCountSql = "select count(*) from message where message.item_type = 0";

		private const string HandleSql = "select * from handle where id=@id and service=@service or (id <> uncanonicalized_id and uncanonicalized_id=@id)";

		private string chatQuery;

		/// <summary>
		/// The room_name column falls back to chat_identifier when room_name is null or empty.
		/// </summary>
		private const string ChatSelectSql = "select chat.ROWID as id, chat.properties, chat.service_name,  (case when chat.room_name is null or length(chat.room_name)=0  then chat.chat_identifier else chat.room_name  end) as room_name,  chat.account_id, chat.account_login, chat_msg_stat.msgcount, chat_msg_stat.unread_count,chat_msg_stat.lastmsgid, chat_msg_stat.text, chat_msg_stat.subject, chat_msg_stat.date, handle.number, handle.numberex ";

		/// <summary>
		/// Adds chat.display_name to the select list; STF has a matching field.
		/// </summary>
		private const string ChatDisplayNameSql = ", chat.display_name ";

		/// <summary>
		/// Builds two derived tables per chat: the handle ids joined with ';', and message
		/// statistics in which unread_count counts only messages neither read nor from me. With
		/// max(ROWID) as the lone min/max aggregate, SQLite takes text, subject and date from that
		/// latest row. The msgcount &gt; 0 filter drops empty chats, and the order is newest date
		/// first, then higher ROWID.
		/// </summary>
		private const string ChatFromSql = " from chat left outer join (select chat_handle_join.chat_id as chat_id, group_concat(handle.id, ';') as number, group_concat(case handle.uncanonicalized_id when null then handle.uncanonicalized_id when '' then handle.uncanonicalized_id else handle.id end,';') as numberex from chat_handle_join left outer join handle on chat_handle_join.handle_id=handle.ROWID group by chat_handle_join.chat_id) handle on chat.ROWID=handle.chat_id left outer join (select chat_message_join.chat_id, count(msg.ROWID) as msgcount, count(case when msg.is_read = 0 and msg.is_from_me = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.[subject] as subject, msg.date as date from chat_message_join left outer join message msg on msg.ROWID = chat_message_join.message_id group by chat_message_join.chat_id) chat_msg_stat on chat.ROWID = chat_msg_stat.chat_id where chat_msg_stat.msgcount > 0 order by chat_msg_stat.date desc, chat.ROWID desc";

		/// <summary>
		/// The column aliases match TTF field names, and number and numberex come from the joined
		/// handle.
		/// </summary>
		private const string MessageSelectSql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered, message.attributedBody,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex ";

		/// <summary>
		/// Adds the balloon columns to the message select; TTF carries matching fields.
		/// </summary>
		private const string MessageBalloonSql = ", message.balloon_bundle_id, message.payload_data ";

		/// <summary>
		/// The left joins keep messages that have no handle or no chat link, and those rows come
		/// back with null handle and chat columns.
		/// </summary>
		private const string MessageFromSql = "from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";

		/// <summary>
		/// InitializeQueries builds these; LoadMessages and LoadChatMessages pick the V8 variant on
		/// version 8 and up.
		/// </summary>
		private string messageQuery;
		private string messageQueryV8;
		private string messageQueryEx;
		private string chatMessageQuery;
		private string chatMessageQueryV8;

		/// <summary>
		/// Keys come from HandleKey(service, id), and one handle may sit under both its canonical
		/// and its uncanonicalized id.
		/// </summary>
		private Dictionary<string, WTF> handleCache = new Dictionary<string, WTF>();

		private const string AttachmentSql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.transfer_name as name, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.total_bytes, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";

		/// <summary>
		/// Matches AttachmentSql but lacks transfer_name and total_bytes; CB uses it below version
		/// 7.
		/// </summary>
		private const string LegacyAttachmentSql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";

		/// <summary>
		/// Several entries share a lookup key across these three lists.
		/// </summary>
		private static readonly string[] schemaStatements;
		private static readonly string[] legacySchemaStatements;
		private static readonly string[] extendedSchemaStatements;

		/// <summary>
		/// LoadChats returns rows of this type; its field names line up with the aliases in
		/// ChatSelectSql.
		/// </summary>
		internal class STF
		{
			public int id;

			public string room_name;

			public string service_name;

			public int msgcount;

			public int unread_count;

			public int lastmsgid;

			public byte[] properties;

			public string number;

			public string numberex;

			public string text;

			public string subject;

			public long date;

			public string account_id;

			public string account_login;

			public string group_id;

			public string display_name;
		}

		internal partial class TTF
		{
			/// <summary>
			/// LoadMessages and LoadChatMessages return rows of this type, with fields mirroring
			/// the MessageSelectSql and MessageBalloonSql aliases; BB hands each row a fresh ZVB
			/// through I.
			/// </summary>
			public int chat_id;

			public int id;

			public string guid;

			public string subject;

			public string text;

			public string number;

			public string numberex;

			public string account;

			public string service;

			public long date;

			public long date_read;

			public long date_delivered;

			public bool is_read;

			public int error;

			public int flags;

			public bool is_from_me;

			public bool is_sent;

			public byte[] attributedBody;

			public byte[] attachmentInfo;

			public string balloon_bundle_id;

			public byte[] payload_data;
		}

		/// <summary>
		/// Holds a handle row that sits in handleCache. DB and EB insert one when no match exists,
		/// and its ROWID stays 0 until the insert's row id is read back.
		/// </summary>
		internal class WTF
		{
			public int ROWID;

			public string id;

			public string country;

			public string service;

			public string uncanonicalized_id;
		}

		/// <summary>
		/// Link between a chat and a message, which EB inserts after a new message is saved.
		/// </summary>
		internal class YTF
		{
			public int chat_id;

			public int message_id;
		}

		/// <summary>
		/// Link between a chat and a handle, inserted only when ChatHandleExists finds no such
		/// pair.
		/// </summary>
		internal class ZTF
		{
			public int chat_id;

			public int handle_id;
		}

		[XmlRoot("chat")]
		internal partial class VTF
		{
			/// <summary>
			/// DB builds this from an AYF: from the saved and current states for an update, and
			/// from the current state for an insert, whose guid is checked first.
			/// </summary>
			public int ROWID;

			public string guid;

			public int style;

			public int state;

			public string account_id;

			public byte[] properties;

			public string chat_identifier;

			public string service_name;

			public string room_name;

			public string account_login;

			public int is_archived;

			public string last_addressed_handle;

			public string display_name;

			public string group_id;
		}

		internal partial class XTF
		{
			/// <summary>
			/// EB builds this from an XXF, as original and current rows for an update or as a
			/// single row for an insert, where handle_id is then set from the resolved handle.
			/// </summary>
			public int ROWID;

			public string guid;

			public string text;

			public int replace;

			public string service_center;

			public int handle_id;

			public string subject;

			public string country;

			public byte[] attributedBody;

			public int version;

			public int type;

			public string service;

			public string account;

			public string account_guid;

			public int error;

			public long date;

			public long date_read;

			public long date_delivered;

			public int is_delivered;

			public int is_finished;

			public int is_emote;

			public int is_from_me;

			public int is_empty;

			public int is_delayed;

			public int is_auto_reply;

			public int is_prepared;

			public int is_read;

			public int is_system_message;

			public int is_sent;

			public int has_dd_results;

			public int is_service_message;

			public int is_forward;

			public int was_downgraded;

			public int is_archive;

			public int cache_has_attachments;

			public string cache_roomnames;

			public int was_data_detected;

			public int was_deduplicated;

			public int is_audio_message;

			public int is_played;

			public int date_played;

			public int item_type;

			public int other_handle;

			public string group_title;

			public int group_action_type;

			public int share_status;

			public int share_direction;

			public int is_expirable;

			public int expire_state;

			public int message_action_type;

			public int message_source;

			public string balloon_bundle_id;

			public byte[] payload_data;
		}

		/// <summary>
		/// Scalar function "read", registered in the static constructor, which returns its argument
		/// converted to Int32.
		/// </summary>
		[SQLiteFunction(Arguments = 1, Name = "read", FuncType = FunctionType.Scalar)]
		public class BUF : SQLiteFunction
		{
			public BUF()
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
		/// Scalar function "delete_attachment_path", which returns its argument converted to a
		/// string.
		/// </summary>
		[SQLiteFunction(Arguments = 1, Name = "delete_attachment_path", FuncType = FunctionType.Scalar)]
		public class CUF : SQLiteFunction
		{
			public CUF()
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
		/// Scalar function that yields true only for a positive integer first argument and a
		/// non-empty second one. For example, (5, "a") gives true, (0, "a") and (5, "") give false,
		/// and a first argument that cannot convert to Int32 throws inside the try and also gives
		/// false.
		/// </summary>
		[SQLiteFunction(Arguments = 2, Name = "before_delete_attachment_path", FuncType = FunctionType.Scalar)]
		public class DUF : SQLiteFunction
		{
			public DUF()
			{
			}

			public override object Invoke(object[] args)
			{
				bool flag = true;
				if (args.Length < 2)
				{
					return false;
				}
				try
				{
					int num = Convert.ToInt32(args[0]);
					// A null second argument throws here, and the catch turns that into false as
					// well.
					if (string.IsNullOrEmpty(args[1].ToString()) || num <= 0)
					{
						flag = false;
					}
				}
				catch
				{
					flag = false;
				}
				return flag;
			}
		}

		internal partial class UTF
		{
			/// <summary>
			/// Attachment row that FB builds from a YXF for both updates and inserts.
			/// </summary>
			public int ROWID;

			public string guid;

			public long created_date;

			public long start_date;

			public string filename;

			public string uti;

			public string mime_type;

			public int transfer_state;

			public int is_outgoing;

			public byte[] user_info;

			public string transfer_name;

			public long total_bytes;

			public string original_guid;
		}

		/// <summary>
		/// Link between a message and an attachment, which FB inserts after a non-audio attachment
		/// is saved.
		/// </summary>
		public class AUF
		{
			public int message_id;

			public int attachment_id;
		}

		/// <summary>
		/// Runs once per type, before first use. It fills the statement arrays from VZF.I lookups.
		/// It then passes the three function classes to WKK.I while holding the ZKK.I monitor, so
		/// this step is serialized with other code that locks that object.
		/// </summary>
		static EUF()
		{
			string[] array = XZF.I(2);
			array[0] = VZF.I(89205);
			array[1] = VZF.I(89298);
			deleteChatStatements = array;
			string[] array2 = XZF.I(4);
			array2[0] = VZF.I(77892);
			array2[1] = VZF.I(89363);
			array2[2] = VZF.I(89464);
			array2[3] = VZF.I(89686);
			deleteMessageStatements = array2;
			string[] array3 = XZF.I(2);
			array3[0] = VZF.I(89799);
			array3[1] = VZF.I(89876);
			deleteAttachmentStatements = array3;
			string[] array4 = XZF.I(7);
			array4[0] = VZF.I(89995);
			array4[1] = VZF.I(90028);
			array4[2] = VZF.I(90087);
			array4[3] = VZF.I(90144);
			array4[4] = VZF.I(78270);
			array4[5] = VZF.I(90181);
			array4[6] = VZF.I(90226);
			cleanupStatements = array4;
			string[] array5 = XZF.I(1);
			array5[0] = VZF.I(90297);
			extraCleanupStatements = array5;
			string[] array6 = XZF.I(43);
			array6[0] = VZF.I(90354);
			array6[1] = VZF.I(91012);
			array6[2] = VZF.I(91298);
			array6[3] = VZF.I(91552);
			array6[4] = VZF.I(92290);
			array6[5] = VZF.I(92472);
			array6[6] = VZF.I(92599);
			array6[7] = VZF.I(92767);
			array6[8] = VZF.I(92878);
			array6[9] = VZF.I(93128);
			array6[10] = VZF.I(93474);
			array6[11] = VZF.I(93838);
			array6[12] = VZF.I(93990);
			array6[13] = VZF.I(94860);
			array6[14] = VZF.I(97760);
			array6[15] = VZF.I(97918);
			array6[16] = VZF.I(98013);
			array6[17] = VZF.I(98165);
			array6[18] = VZF.I(98301);
			array6[19] = VZF.I(98422);
			array6[20] = VZF.I(98537);
			array6[21] = VZF.I(98664);
			array6[22] = VZF.I(98791);
			array6[23] = VZF.I(99057);
			array6[24] = VZF.I(99891);
			array6[25] = VZF.I(100275);
			array6[26] = VZF.I(100453);
			array6[27] = VZF.I(100601);
			array6[28] = VZF.I(100771);
			array6[29] = VZF.I(101943);
			array6[30] = VZF.I(102705);
			array6[31] = VZF.I(102905);
			array6[32] = VZF.I(103325);
			array6[33] = VZF.I(103509);
			array6[34] = VZF.I(103705);
			array6[35] = VZF.I(104299);
			array6[36] = VZF.I(104717);
			array6[37] = VZF.I(104869);
			array6[38] = VZF.I(105037);
			array6[39] = VZF.I(105205);
			array6[40] = VZF.I(105383);
			array6[41] = VZF.I(105561);
			array6[42] = VZF.I(105731);
			schemaStatements = array6;
			string[] array7 = XZF.I(30);
			array7[0] = VZF.I(90354);
			array7[1] = VZF.I(105899);
			array7[2] = VZF.I(106147);
			array7[3] = VZF.I(106761);
			array7[4] = VZF.I(106878);
			array7[5] = VZF.I(106981);
			array7[6] = VZF.I(107329);
			array7[7] = VZF.I(107695);
			array7[8] = VZF.I(108363);
			array7[9] = VZF.I(110451);
			array7[10] = VZF.I(98165);
			array7[11] = VZF.I(97760);
			array7[12] = VZF.I(98013);
			array7[13] = VZF.I(98301);
			array7[14] = VZF.I(111103);
			array7[15] = VZF.I(111489);
			array7[16] = VZF.I(111953);
			array7[17] = VZF.I(112719);
			array7[18] = VZF.I(100275);
			array7[19] = VZF.I(113485);
			array7[20] = VZF.I(113907);
			array7[21] = VZF.I(114475);
			array7[22] = VZF.I(114869);
			array7[23] = VZF.I(104717);
			array7[24] = VZF.I(115479);
			array7[25] = VZF.I(115641);
			array7[26] = VZF.I(115805);
			array7[27] = VZF.I(115977);
			array7[28] = VZF.I(105561);
			array7[29] = VZF.I(116151);
			legacySchemaStatements = array7;
			string[] array8 = XZF.I(45);
			array8[0] = VZF.I(116319);
			array8[1] = VZF.I(91298);
			array8[2] = VZF.I(91012);
			array8[3] = VZF.I(117201);
			array8[4] = VZF.I(92767);
			array8[5] = VZF.I(92599);
			array8[6] = VZF.I(92472);
			array8[7] = VZF.I(92290);
			array8[8] = VZF.I(92878);
			array8[9] = VZF.I(106981);
			array8[10] = VZF.I(107329);
			array8[11] = VZF.I(93838);
			array8[12] = VZF.I(93990);
			array8[13] = VZF.I(117979);
			array8[14] = VZF.I(98165);
			array8[15] = VZF.I(97760);
			array8[16] = VZF.I(98013);
			array8[17] = VZF.I(98301);
			array8[18] = VZF.I(98422);
			array8[19] = VZF.I(121607);
			array8[20] = VZF.I(97918);
			array8[21] = VZF.I(98664);
			array8[22] = VZF.I(98537);
			array8[23] = VZF.I(98791);
			array8[24] = VZF.I(121769);
			array8[25] = VZF.I(99057);
			array8[26] = VZF.I(111103);
			array8[27] = VZF.I(100275);
			array8[28] = VZF.I(100453);
			array8[29] = VZF.I(100601);
			array8[30] = VZF.I(100771);
			array8[31] = VZF.I(101943);
			array8[32] = VZF.I(102705);
			array8[33] = VZF.I(113485);
			array8[34] = VZF.I(103509);
			array8[35] = VZF.I(103325);
			array8[36] = VZF.I(104299);
			array8[37] = VZF.I(103705);
			array8[38] = VZF.I(104717);
			array8[39] = VZF.I(115479);
			array8[40] = VZF.I(115641);
			array8[41] = VZF.I(115805);
			array8[42] = VZF.I(115977);
			array8[43] = VZF.I(105561);
			array8[44] = VZF.I(122259);
			extendedSchemaStatements = array8;
			object syncRoot = ZKK.I;
			Monitor.Enter(syncRoot);
			try
			{
				WKK.I(typeof(BUF));
				WKK.I(typeof(CUF));
				WKK.I(typeof(DUF));
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// The order matters: iosVersion must be set before InitializeQueries reads it. The
		/// connection opens in WAL journal mode with ISO 8601 dates in UTC before MB(prepare) runs.
		/// </summary>
		public EUF(string path, Version version, bool prepare)
		{
			iosVersion = version;
			databasePath = path;
			database = new ZKK(databasePath, SQLiteDateFormats.ISO8601, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException);
			MB(prepare);
			InitializeQueries();
		}

		/// <summary>
		/// The finalizer passes false, so it releases nothing; only Dispose closes the connection.
		/// </summary>
		~EUF()
		{
			LB(false);
		}

		public void Dispose()
		{
			LB(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When disposing, this drops the transaction and both caches and disposes the connection;
		/// handleCache is left as it is.
		/// </summary>
		public void LB(bool disposing)
		{
			if (disposing)
			{
				transaction = null;
				attachments = null;
				messages = null;
				database.Dispose();
			}
		}

		/// <summary>
		/// Clears handleCache, then commits any pending transaction. The field is nulled before
		/// Commit so a failed commit cannot leave it pointing at a finished transaction. On failure
		/// the transaction is rolled back and the error rethrown, and in every case the transaction
		/// object is disposed.
		/// </summary>
		public void KB()
		{
			handleCache.Clear();
			SQLiteTransaction current = transaction;
			if (current != null)
			{
				try
				{
					transaction = null;
					current.Commit();
				}
				catch (Exception)
				{
					current.Rollback();
					throw;
				}
				finally
				{
					current.Dispose();
				}
			}
		}

		/// <summary>
		/// True when a file exists at the path given to the constructor.
		/// </summary>
		public bool I
		{
			get
			{
				return File.Exists(databasePath);
			}
		}

		/// <summary>
		/// Reads every message afresh, bypassing the messages cache, and passes a new ZVB to each
		/// row's I.
		/// </summary>
		public IList<ZVB> BB()
		{
			List<ZVB> list = new List<ZVB>();
			foreach (TTF item in LoadMessages())
			{
				ZVB zVB = new ZVB();
				item.I(zVB);
				list.Add(zVB);
			}
			return list;
		}

		/// <summary>
		/// Filters the cached full message list in memory for every chat id in chat.BT.I. Each
		/// match gets chat.TB as its Z, whichever listed id it came from.
		/// </summary>
		public IList<ZVB> BB(AYF chat)
		{
			if (messages == null)
			{
				messages = LoadMessages();
			}
			List<ZVB> list = new List<ZVB>();
			if (chat.BT.I != null)
			{
				// An empty id list is seeded with chat.TB, so a chat with no merged ids still
				// finds its own messages.
				if (chat.BT.I.Count == 0)
				{
					chat.BT.I.Add(chat.TB);
				}
			}
			// The dictionary serves as a set, so the id list must hold no duplicates, since
			// Dictionary.Add throws on a repeated key.
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			foreach (int item in chat.BT.I)
			{
				dictionary.Add(item, 0);
			}
			foreach (TTF item2 in messages)
			{
				if (dictionary.ContainsKey(item2.chat_id))
				{
					ZVB zVB = new ZVB();
					item2.I(zVB);
					zVB.Z = chat.TB;
					list.Add(zVB);
				}
			}
			// Rows from several chats come in load order, so they are sorted with the LB
			// comparison only when more than one id is listed.
			if (chat.BT.I.Count > 1)
			{
				list.Sort(LB);
			}
			return list;
		}

		/// <summary>
		/// Loads all attachments once, using the newer query on version 7 and up and the legacy one
		/// otherwise. It then keeps those whose msg_id equals message.TB, in load order, and hands
		/// them to SplitParts.
		/// </summary>
		public IList<YVB> CB(XXF message, string location, bool option)
		{
			if (attachments == null)
			{
				if (iosVersion.Major >= 7)
				{
					attachments = LoadAttachments();
				}
				else
				{
					attachments = LoadLegacyAttachments();
				}
			}
			List<CTF> list = new List<CTF>();
			foreach (CTF item in attachments)
			{
				if (item.msg_id == message.TB)
				{
					list.Add(item);
				}
			}
			return SplitParts(message, location, option, list);
		}

		/// <summary>
		/// Queries only on version 7 and up. A failed query is logged through VPK.I and 0 is
		/// returned, as it is below version 7.
		/// </summary>
		public long IB()
		{
			long result = 0L;
			if (iosVersion.Major >= 7)
			{
				try
				{
					result = database.I(VZF.I(78813));
				}
				catch (Exception ex)
				{
					VPK.I(VZF.I(78892), ex);
				}
			}
			return result;
		}

		/// <summary>
		/// Collects the non-empty strings from the first column; on an exception it logs and
		/// returns what was read so far.
		/// </summary>
		public IList<string> HB()
		{
			List<string> list = new List<string>();
			try
			{
				string sql = VZF.I(78959);
				using (SQLiteDataReader sQLiteDataReader = database.I(sql, new SQLiteParameter[0]))
				{
					while (sQLiteDataReader.Read())
					{
						string @string = sQLiteDataReader.GetString(0);
						if (!string.IsNullOrEmpty(@string))
						{
							list.Add(@string);
						}
					}
				}
			}
			catch (Exception ex)
			{
				VPK.I(ex);
			}
			return list;
		}

		private IList<YVB> SplitParts(XXF message, string location, bool option, IList<CTF> parts)
		{
			List<YVB> list = new List<YVB>();
			if (message.MP != null && parts != null && parts.Count > 0)
			{
				int num = 0;
				StringBuilder stringBuilder = new StringBuilder();
				string mP = message.MP;
				foreach (char c in mP)
				{
					if (c == '\uFFFC')
					{
						if (stringBuilder.Length > 0)
						{
							string text = stringBuilder.ToString();
							YVB yVB = new YVB();
							CTF cTF = new CTF(text);
							cTF.I(message, yVB, location, option);
							list.Add(yVB);
							stringBuilder.Remove(0, stringBuilder.Length);
						}
						// Markers beyond the attachment count add nothing but still advance num;
						// attachments beyond the marker count are never emitted.
						if (parts != null && parts.Count - 1 >= num)
						{
							CTF cTF2 = parts[num];
							YVB yVB2 = new YVB();
							cTF2.I(message, yVB2, location, option);
							list.Add(yVB2);
						}
						num++;
					}
					else
					{
						stringBuilder.Append(c);
					}
				}
				if (parts != null && parts.Count > 0 && stringBuilder.Length > 0)
				{
					string text2 = stringBuilder.ToString();
					YVB yVB3 = new YVB();
					CTF cTF3 = new CTF(text2);
					cTF3.I(message, yVB3, location, option);
					list.Add(yVB3);
				}
			}
			return list;
		}

		/// <summary>
		/// Overload for writes that have no original row, as with inserts.
		/// </summary>
		private int Save(string sql, SBI item, object current)
		{
			return Save(sql, item, null, current);
		}

		/// <summary>
		/// YTB.I runs the statement according to item.FAB. After a successful insert, the new row
		/// id is read at once into item.TB so callers can write link rows keyed on it; no other
		/// insert may run between these two steps.
		/// </summary>
		private int Save(string sql, SBI item, object original, object current)
		{
			int num = YTB.I(database, sql, item.FAB, original, current);
			if (num > 0 && item.FAB == IWH.Added)
			{
				item.TB = LastInsertRowId();
			}
			return num;
		}

		/// <summary>
		/// Dispatches on chat.FAB; any other state returns 0 without touching the database.
		/// </summary>
		public int DB(AYF chat)
		{
			int result = 0;
			switch (chat.FAB)
			{
			case IWH.Deleted:
				return DeleteChat(chat);
			case IWH.Modified:
			{
				chat.OHB();
				VTF original = new VTF(chat, chat.JGB);
				VTF current = new VTF(chat, chat.BT);
				result = Save(VZF.I(79022), chat, original, current);
				break;
			}
			case IWH.Added:
			{
				chat.OHB();
				VTF added = new VTF(chat, chat.BT);
				// An existing chat with the same guid is reused: its id goes into chat.TB and 1 is
				// returned without an insert.
				object obj = FindChatId(added.guid);
				if (obj != null)
				{
					result = 1;
					chat.TB = Convert.ToInt32(obj);
				}
				else
				{
					result = Save(VZF.I(79022), chat, added);
				}
				// Each message gets the chat id in SP, which EB reads when it links a new handle
				// to a chat.
				foreach (XXF message in chat.HBB)
				{
					message.SP = chat.TB;
				}
				ZTF chatHandle = new ZTF();
				string rFB = chat.IGB.PS.SC.RFB;
				string[] bQ = chat.BQ;
				foreach (string text in bQ)
				{
					// Participants that are empty or fail GVF.apc are skipped.
					if (!string.IsNullOrEmpty(text) && GVF.apc(text))
					{
						string text2 = GVF.CB(rFB, text, true);
						// With exactly one participant, a non-empty chat_identifier replaces the
						// computed handle id.
						if (chat.BQ.Length == 1 && !string.IsNullOrEmpty(added.chat_identifier))
						{
							text2 = added.chat_identifier;
						}
						// The first matching handle is reused; otherwise a new one is inserted,
						// its ROWID is read back and it is cached. If that insert affects no rows,
						// ROWID stays 0 and no chat link is written.
						IList<WTF> list = FindHandles(text2, added.service_name);
						WTF wTF;
						if (list != null && list.Count > 0)
						{
							wTF = list[0];
						}
						else
						{
							wTF = new WTF();
							wTF.ROWID = 0;
							wTF.id = text2;
							wTF.service = added.service_name;
							wTF.country = rFB;
							wTF.uncanonicalized_id = GVF.CB(rFB, text, false);
							if (YTB.I(database, VZF.I(79031), IWH.Added, wTF) > 0)
							{
								wTF.ROWID = LastInsertRowId();
								CacheHandle(wTF);
							}
						}
						if (wTF.ROWID != 0)
						{
							chatHandle.chat_id = chat.TB;
							chatHandle.handle_id = wTF.ROWID;
							// This check keeps repeated saves from adding duplicate chat-handle
							// rows.
							if (!ChatHandleExists(chatHandle.chat_id, chatHandle.handle_id))
							{
								YTB.I(database, VZF.I(79044), IWH.Added, chatHandle);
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
		/// Counts the rows for the pair with a query formatted under the invariant culture. Any
		/// exception counts as not found, so the caller then inserts the link.
		/// </summary>
		private bool ChatHandleExists(int chatId, int handleId)
		{
			try
			{
				return Convert.ToInt32(database.I(string.Format(NumberFormatInfo.InvariantInfo, VZF.I(79077), chatId, handleId))) > 0;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Dispatches on message.FAB to delete, to update with original and current rows, or to
		/// insert; other states return 0.
		/// </summary>
		public int EB(XXF message)
		{
			int num = 0;
			IWH fAB = message.FAB;
			if (fAB == IWH.Deleted)
			{
				return DeleteMessage(message);
			}
			if (fAB == IWH.Modified)
			{
				XTF original = new XTF(message, message.JGB);
				XTF current = new XTF(message, message.BT);
				num = Save(VZF.I(68879), message, original, current);
			}
			else if (fAB == IWH.Added)
			{
				string rFB = message.NHB.IGB.PS.SC.RFB;
				string text = GVF.CB(rFB, message.JP, true);
				// As in DB, a non-empty OHB on a single-participant chat overrides the computed
				// handle id.
				if (message.NHB.BQ.Length == 1 && !string.IsNullOrEmpty(message.NHB.OHB))
				{
					text = message.NHB.OHB;
				}
				WTF wTF = null;
				// The handle's service depends on whether NP equals GEI.Z.
				string text2 = ((message.NP != GEI.Z) ? VZF.I(22043) : VZF.I(78495));
				if (!string.IsNullOrEmpty(text))
				{
					IList<WTF> list = FindHandles(text, text2);
					if (list != null && list.Count > 0)
					{
						wTF = list[0];
					}
					else
					{
						wTF = new WTF();
						wTF.ROWID = 0;
						wTF.id = text;
						wTF.service = text2;
						wTF.country = rFB;
						wTF.uncanonicalized_id = GVF.CB(rFB, message.JP, false);
						if (YTB.I(database, VZF.I(79031), IWH.Added, wTF) > 0)
						{
							wTF.ROWID = LastInsertRowId();
							CacheHandle(wTF);
						}
						// Only a newly inserted handle is linked to the chat, through the SP that
						// DB set; a handle found by lookup skips this step.
						if (wTF.ROWID != 0 && message.SP != 0)
						{
							ZTF chatHandle = new ZTF();
							chatHandle.chat_id = message.SP;
							chatHandle.handle_id = wTF.ROWID;
							if (!ChatHandleExists(chatHandle.chat_id, chatHandle.handle_id))
							{
								YTB.I(database, VZF.I(79044), IWH.Added, chatHandle);
							}
						}
					}
				}
				XTF added = new XTF(message, message.BT);
				// With empty text no handle is resolved, and handle_id keeps the value it was
				// built with.
				if (wTF != null)
				{
					added.handle_id = wTF.ROWID;
				}
				num = Save(VZF.I(68879), message, added);
				// The join row uses message.TB, which Save has just set from the insert's row id.
				if (num > 0)
				{
					YTF chatMessage = new YTF();
					chatMessage.chat_id = message.NHB.TB;
					chatMessage.message_id = message.TB;
					YTB.I(database, VZF.I(79225), IWH.Added, chatMessage);
				}
			}
			return num;
		}

		/// <summary>
		/// Dispatches on attachment.FAB, and updates pass only the current row. An added audio
		/// attachment writes nothing and reports 1; any other added one is inserted and linked to
		/// its message's TB.
		/// </summary>
		public int FB(YXF attachment)
		{
			int result = 0;
			IWH fAB = attachment.FAB;
			if (fAB == IWH.Deleted)
			{
				return DeleteAttachment(attachment);
			}
			if (fAB == IWH.Modified)
			{
				UTF current = new UTF(attachment);
				result = Save(VZF.I(79260), attachment, current);
			}
			else if (fAB == IWH.Added)
			{
				if (attachment.PB != MediaType.Audio)
				{
					UTF added = new UTF(attachment);
					result = Save(VZF.I(79260), attachment, added);
					if (result > 0)
					{
						AUF messageAttachment = new AUF();
						messageAttachment.message_id = attachment.NHB.TB;
						messageAttachment.attachment_id = attachment.TB;
						YTB.I(database, VZF.I(79281), IWH.Added, messageAttachment);
					}
				}
				else
				{
					result = 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Drops both caches and handleCache so later reads reload, then runs cleanupStatements,
		/// plus extraCleanupStatements on version 9 and up. Returns the sum of the batch results.
		/// </summary>
		public int GB()
		{
			if (attachments != null)
			{
				attachments = null;
			}
			if (messages != null)
			{
				messages = null;
			}
			handleCache.Clear();
			int num = database.I(cleanupStatements, null);
			if (iosVersion.Major >= 9)
			{
				num += database.I(extraCleanupStatements, null);
			}
			return num;
		}

		/// <summary>
		/// Each delete method binds the item's TB as one Int32 parameter and runs its statement
		/// batch with it.
		/// </summary>
		private int DeleteChat(AYF chat)
		{
			SQLiteParameter parameter = new SQLiteParameter(VZF.I(63517), DbType.Int32)
			{
				Value = chat.TB
			};
			return database.I(deleteChatStatements, parameter);
		}

		private int DeleteMessage(XXF message)
		{
			SQLiteParameter parameter = new SQLiteParameter(VZF.I(63517), DbType.Int32)
			{
				Value = message.TB
			};
			return database.I(deleteMessageStatements, parameter);
		}

		private int DeleteAttachment(YXF attachment)
		{
			SQLiteParameter parameter = new SQLiteParameter(VZF.I(63517), DbType.Int32)
			{
				Value = attachment.TB
			};
			return database.I(deleteAttachmentStatements, parameter);
		}

		/// <summary>
		/// Version 8 and up uses a different scalar query, and the result is converted to Int32.
		/// </summary>
		public int Z()
		{
			string sql = VZF.I(69121);
			if (iosVersion.Major >= 8)
			{
				sql = VZF.I(79328);
			}
			return Convert.ToInt32(database.I(sql));
		}

		/// <summary>
		/// Joins service and id with a fixed separator, so equal ids under different services stay
		/// apart.
		/// </summary>
		private static string HandleKey(string service, string id)
		{
			return service + VZF.I(79441) + id;
		}

		/// <summary>
		/// Stores the handle under its canonical id, and also under uncanonicalized_id when that is
		/// non-empty and different, so a lookup by either form hits the same object.
		/// </summary>
		private void CacheHandle(WTF handle)
		{
			handleCache[HandleKey(handle.service, handle.id)] = handle;
			if (!string.IsNullOrEmpty(handle.uncanonicalized_id) && !(handle.uncanonicalized_id == handle.id))
			{
				handleCache[HandleKey(handle.service, handle.uncanonicalized_id)] = handle;
			}
		}

		/// <summary>
		/// A cache hit returns a one-item list. On a miss the database is queried by id and service
		/// and each returned handle is cached; callers treat null or empty as no match.
		/// </summary>
		private IList<WTF> FindHandles(string id, string service)
		{
			if (handleCache.TryGetValue(HandleKey(service, id), out WTF value))
			{
				List<WTF> list = new List<WTF>();
				list.Add(value);
				return list;
			}
			IList<WTF> list2 = database.I<WTF>(VZF.I(79448), new SQLiteParameter(VZF.I(63517), id), new SQLiteParameter(VZF.I(79672), service));
			if (list2 != null && list2.Count > 0)
			{
				foreach (WTF item in list2)
				{
					CacheHandle(item);
				}
			}
			return list2;
		}

		/// <summary>
		/// DB treats a null result as no existing chat and otherwise converts the result to Int32.
		/// </summary>
		private object FindChatId(string guid)
		{
			return database.I(VZF.I(79689), new SQLiteParameter(VZF.I(79768), guid));
		}

		private IList<STF> LoadChats()
		{
			return database.I<STF>(chatQuery);
		}

		/// <summary>
		/// Version 8 and up uses the V8 variant built in InitializeQueries.
		/// </summary>
		private IList<TTF> LoadMessages()
		{
			string text = messageQuery;
			if (iosVersion.Major >= 8)
			{
				text = messageQueryV8;
			}
			return database.I<TTF>(text);
		}

		/// <summary>
		/// Makes the same version choice, with the chat id bound as a parameter.
		/// </summary>
		private IList<TTF> LoadChatMessages(int chatId)
		{
			string text = chatMessageQuery;
			if (iosVersion.Major >= 8)
			{
				text = chatMessageQueryV8;
			}
			return database.I<TTF>(text, new SQLiteParameter(VZF.I(74701), chatId));
		}

		private IList<CTF> LoadAttachments()
		{
			return database.I<CTF>(VZF.I(79779));
		}

		private IList<CTF> LoadLegacyAttachments()
		{
			return database.I<CTF>(VZF.I(80549));
		}

		/// <summary>
		/// Narrowed to int, and must directly follow the insert it belongs to.
		/// </summary>
		private int LastInsertRowId()
		{
			return (int)database.I();
		}

		/// <summary>
		/// The base queries are chosen by version, at 7 for chats and at 10 for messages. The V8,
		/// Ex and chat-specific message queries are derived from messageQuery through ZAG.I, so
		/// they inherit that choice.
		/// </summary>
		private void InitializeQueries()
		{
			if (iosVersion.Major >= 7)
			{
				chatQuery = VZF.I(81203);
			}
			else
			{
				chatQuery = VZF.I(83965);
			}
			if (iosVersion.Major >= 10)
			{
				messageQuery = VZF.I(86687);
			}
			else
			{
				messageQuery = VZF.I(87861);
			}
			messageQueryV8 = ZAG.I(messageQuery, VZF.I(88935));
			messageQueryEx = ZAG.I(messageQuery, VZF.I(88935));
			chatMessageQuery = ZAG.I(messageQuery, VZF.I(88990));
			chatMessageQueryV8 = ZAG.I(messageQuery, VZF.I(89073));
		}
	}
}
