/*
 * Reads and writes a device's SMS and Madrid message SQLite database, turning rows into chat and
 * message objects and turning changed objects back into rows. Reads go through SQLiteDbHelper
 * queries into row classes whose CopyTo methods fill ChatInfo and MessageContent;
 * GetMessageContents rebuilds a message's parts from its text, its attachment rows and its piece
 * rows. Writes are driven by each item's RecordState: Deleted items run fixed delete statements,
 * Modified and most Added items become record objects that are saved, and inserted rows take their
 * new id from the connection's last insert rowid. SaveChat gives a new thread's messages their
 * ChatId, which SaveMessage then uses in part file paths, so a thread is saved before its
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Collections;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Wrapper.Messages;
using ZALRELIN.Wrapper.Device;

namespace ZALRELIN.Wrapper.Device
{
	internal sealed partial class SMSDatabase : IMessageDatabase, IDisposable
	{
		#region Inner Class

		internal partial class ChatRow
		{
			/// <summary>
			/// One row of a chat list query; is_madrid tells whether it came from an SMS group or a
			/// Madrid chat, and participants and properties stay as raw byte blobs.
			/// </summary>
			public int id;
			public int msgcount;
			public int unread_count;
			public int lastmsgid;
			public string number;
			public string text;
			public bool is_madrid;
			public long date;
			public string room_name;
			public byte[] participants;
			public byte[] properties;
			public string account_id;
			public string account_login;
		}


		internal partial class MessageRow
		{
			/// <summary>
			/// Row shape used both for message rows and for chat list rows: GetAllChatRows,
			/// GetMadridChatRows and GetSmsChatRows all read into it, and GetChats copies each one
			/// into a ChatInfo.
			/// </summary>
			public int id;
			public string subject;
			public string text;
			public string number;
			public string account;
			public string service;
			public long date;
			public long date_read;
			public long date_delivered;
			public bool is_read;
			public bool is_madrid;
			public int error;
			public int flags;
			public byte[] attachmentInfo;
			public byte[] attributedBody;
		}


		internal partial class MessagePieceRow
		{
			/// <summary>
			/// One piece row as read by GetMessagePieces; GetMessageContents turns each into a
			/// MessageContent placed after the text and attachment parts.
			/// </summary>
			public int id;
			public byte[] data;
			public int part_id;
			public int preview_part;
			public int height;
			public int version;
			public int flags;
			public string content_type;
			public int content_id;
			public string content_loc;
			public byte[] headers;
		}


		[XmlRoot("msg_group")]
		internal partial class MsgGroupRecord
		{
			public int ROWID;

			public int type;

			public int newest_message;

			public int unread_count;

			public int hash;

			/// <summary>
			/// Builds a key from the last four characters of each address, or the whole address
			/// when it has four or fewer, joined in array order, then hashes its UTF-8 bytes. For
			/// example {"5551234567", "123"} gives "4567123". Address order changes the result, but
			/// addresses that differ only before their last four characters do not. A null or empty
			/// array returns 0.
			/// </summary>
			private int ComputeAddressHash(string[] addresses)
			{
				if (addresses != null)
				{
					if (addresses.Length > 0)
					{
						StringBuilder sb = new StringBuilder();
						foreach (string address in addresses)
						{
							if (address.Length > 4)
							{
								sb.Append(address.Substring(address.Length - 4));
							}
							else
							{
								sb.Append(address);
							}
						}
						return this.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
					}
				}
				return 0;
			}


			/// <summary>
			/// XOR-then-multiply hash over the bytes. The steps run in 64-bit long, but the low 32
			/// bits of each product depend only on the low 32 bits of its operands, so the final
			/// (int) cast equals doing every step in 32-bit unsigned arithmetic from 2166136261,
			/// the unsigned reading of -2128831035. Null or empty data returns 0.
			/// </summary>
			private int ComputeHash(byte[] data)
			{
				if (data != null)
				{
					if (data.Length > 0)
					{
						long k = 0L;
						long hash = -2128831035L;
						int i = 0;
						for (i = 0; i < data.Length; i++)
						{
							k = 16777619L * (hash ^ data[i]);
							hash = k;
						}
						return (int)hash;
					}
				}
				return 0;
			}
		}


		[XmlRoot("madrid_attachment")]
		internal class MadridAttachmentRecord
		{
			/// <summary>
			/// Maps a part's content to an attachment row: content id becomes ROWID, create and
			/// modify times go through AppleTime.ToTimestamp into created_date and start_date, and
			/// uti_type comes from the MIME type when present, else from the extension, else stays
			/// null. Every record built here gets transfer_state 5 and message_id -1.
			/// </summary>
			public MadridAttachmentRecord(MessagePart part)
			{
				MessageContent content = part.Content;
				this.ROWID = content.id;
				this.attachment_guid = content.Guid;
				this.created_date = (long)AppleTime.ToTimestamp(content.createTime);
				this.start_date = (long)AppleTime.ToTimestamp(content.modifiedTime);
				this.filename = content.path;
				if (!string.IsNullOrEmpty(content.mimeType))
				{
					this.uti_type = UtiHelper.FromMimeType(content.mimeType);
				}
				else if (!string.IsNullOrEmpty(content.extension))
				{
					this.uti_type = UtiHelper.FromExtension(content.extension);
				}
				this.mime_type = content.mimeType;
				this.transfer_state = 5;
				this.is_incoming = (part.Message.Direction == MessageDirection.Incoming);
				this.message_id = -1;
			}

			public int ROWID;

			public string attachment_guid;

			public long created_date;

			public long start_date;

			public string filename;

			public string uti_type;

			public string mime_type;

			public int transfer_state;

			public bool is_incoming;

			public int message_id;
		}


		[XmlRoot("msg_pieces")]
		internal class MessagePieceRecord
		{
			/// <summary>
			/// Builds the companion record saved ahead of a non-text piece in SaveMessagePart: it
			/// keeps message_id and part_id, points preview_part at that part_id, and leaves ROWID
			/// 0 and data, content_id and content_loc null.
			/// </summary>
			public MessagePieceRecord(MessagePieceRecord piece)
			{
				this.message_id = piece.message_id;
				this.part_id = piece.part_id;
				this.preview_part = piece.part_id;
				this.content_type = string.Empty;
				this.version = 1;
			}


			/// <summary>
			/// Maps a non-Madrid part to a piece record. PartIndex 2 gives part_id 2 and content_id
			/// "3"; a negative index leaves part_id 0 and content_id null. Parts with no content
			/// type or of text media type get flags 4 and carry their text as UTF-8 in data; other
			/// parts leave data null. preview_part is -1 here, unlike in the copy constructor.
			/// </summary>
			public MessagePieceRecord(MessagePart part)
			{
				MessageContent content = part.Content;
				this.ROWID = content.id;
				this.message_id = part.Message.Id;
				this.content_loc = content.fileName;
				this.content_type = part.ContentType;
				int partIndex = part.PartIndex;
				if (partIndex >= 0)
				{
					this.part_id = partIndex;
					this.content_id = (partIndex + 1).ToString();
				}
				if (string.IsNullOrEmpty(part.ContentType) || part.MediaType == MediaType.Text)
				{
					this.flags = 4;
					if (!string.IsNullOrEmpty(content.text))
					{
						this.data = Encoding.UTF8.GetBytes(content.text);
					}
				}
				this.version = 1;
				this.preview_part = -1;
			}

			public int ROWID;

			public int message_id;

			public byte[] data;

			public int part_id;

			public int preview_part;

			public string content_type;

			public int height;

			public int version;

			public int flags;

			public string content_id;

			public string content_loc;

			public byte[] headers;
		}


		[XmlRoot("group_member")]
		internal class GroupMemberRecord
		{
			public int ROWID;

			public int group_id;

			public string address;

			public string country;
		}


		/// <summary>
		/// SQL scalar read(x): returns x converted to int; called without an argument it returns
		/// 33, the value of SmsFlags.Unread.
		/// </summary>
		[SQLiteFunction(Arguments = 1, Name = "read", FuncType = FunctionType.Scalar)]
		private class ReadFunction : SQLiteFunction
		{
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
		/// SQL scalar delete_attachment_path(x): returns its argument as a string, or an empty
		/// string when called without one.
		/// </summary>
		[SQLiteFunction(Arguments = 1, Name = "delete_attachment_path", FuncType = FunctionType.Scalar)]
		private class DeleteAttachmentPathFunction : SQLiteFunction
		{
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
		/// SQL scalar before_delete_attachment_path(id, path): true only when id converts to a
		/// positive int and path's text is non-empty. A value that cannot convert, such as NULL or
		/// a non-numeric string, is caught and gives false, so (12, 'a.jpg') is true while (0,
		/// 'a.jpg') and (12, '') are false.
		/// </summary>
		[SQLiteFunction(Arguments = 2, Name = "before_delete_attachment_path", FuncType = FunctionType.Scalar)]
		private class BeforeDeleteAttachmentPathFunction : SQLiteFunction
		{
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


		/// <summary>
		/// Values for the SMS flags column; None and Default are both 0.
		/// </summary>
		public enum SmsFlags : int
		{
			None = 0,

			Default = 0,

			Received = 2,

			Sent = 3,

			Outgoing = 5,

			Unread = 33,

			SentUnread = 35,

			Delivered = 16387,
		}


		[XmlRoot("madrid_chat")]
		internal partial class MessageRecord
		{
			/// <summary>
			/// One message row shared by SMS and Madrid messages; is_madrid picks which columns the
			/// queries read, flags and address for SMS, madrid_flags and madrid_handle for Madrid.
			/// </summary>
			public int ROWID;

			public string address;

			public long date;

			public string text;

			public int flags;

			public int replace;

			public string svc_center;

			public int group_id;

			public int association_id;

			public int height;

			public int UIFlags;

			public int version;

			public string subject;

			public string country;

			public byte[] headers;

			public byte[] recipients;

			public bool read;

			public byte[] madrid_attributedBody;

			public string madrid_handle;

			public int madrid_version;

			public string madrid_guid;

			public int madrid_type;

			public string madrid_roomname;

			public string madrid_service;

			public string madrid_account;

			public string madrid_account_guid;

			public int madrid_flags;

			public byte[] madrid_attachmentInfo;

			public string madrid_url;

			public int madrid_error;

			public bool is_madrid;

			public long madrid_date_read;

			public long madrid_date_delivered;
		}


		/// <summary>
		/// Values for the madrid_flags column. Each attachment value is its counterpart plus 65536,
		/// e.g. IncomingAttachmentRead 77825 = IncomingRead 12289 + 65536. IncomingUnread (4097) is
		/// the value the chat list query counts as unread.
		/// </summary>
		public enum MadridFlags : int
		{
			None = 0,

			IncomingRead = 12289,

			IncomingAttachmentRead = 77825,

			IncomingUnread = 4097,

			IncomingAttachmentUnread = 69633,

			OutgoingDelivered = 36869,

			OutgoingRead = 45061,

			OutgoingSent = 32773,

			OutgoingReadReceipt = 45069,

			OutgoingAttachmentDelivered = 102405,

			OutgoingPending = 5,

			OutgoingAttachment = 65541,
		}


		[XmlRoot("madrid_chat")]
		internal partial class MadridChatRecord
		{
			/// <summary>
			/// One Madrid chat row; the chat list query keys it by room_name, or chat_identifier
			/// when room_name is null, and matches messages by the same rule.
			/// </summary>
			public int ROWID;

			public int style;

			public int state;

			public string account_id;

			public byte[] properties;

			public string chat_identifier;

			public string service_name;

			public string guid;

			public string room_name;

			public string account_login;

			public byte[] participants;
		}

		#endregion

		private Version iosVersion;

		private string databasePath;

		/// <summary>
		/// Owned by this instance and released in Dispose(true); every read and write goes through
		/// it.
		/// </summary>
		private SQLiteDbHelper database;

		/// <summary>
		/// Each array holds the statements passed to ExecuteNonQuery; the delete arrays are run
		/// with one id parameter, DeleteGroupSql holds two statements, and ClearAllSql holds six
		/// run with no parameters.
		/// </summary>
		private static readonly string[] DeleteMadridChatSql = new string[] { StringPool.Get(64040) };

		private static readonly string[] DeleteGroupSql = new string[] { StringPool.Get(64119), StringPool.Get(64194) };

		private static readonly string[] DeleteMessageSql = new string[] { StringPool.Get(64281) };

		private static readonly string[] DeleteMadridAttachmentSql = new string[] { StringPool.Get(64352) };

		private static readonly string[] DeleteMessagePieceSql = new string[] { StringPool.Get(64443) };

		private static readonly string[] ClearAllSql = new string[]
		{
			StringPool.Get(64520),
			StringPool.Get(64567),
			StringPool.Get(64610),
			StringPool.Get(64659),
			StringPool.Get(64698),
			StringPool.Get(64757)
		};

		/// <summary>
		/// Counts every row of the message table, SMS and Madrid alike.
		/// </summary>
		private const string CountMessagesSql = "select count(*) from message";

		/// <summary>
		/// Lists SMS groups and Madrid chats in one result, newest date first, then highest id. The
		/// SMS half joins each msg_group to its members joined with ';' and to stats over
		/// non-Madrid messages grouped by group_id, counting rows whose read is non-zero. The
		/// Madrid half keys chats by room_name, else chat_identifier, matches Madrid messages by
		/// madrid_roomname, else madrid_handle, and counts those with madrid_flags 4097. The left
		/// joins keep chats without messages, whose counts and date come out null.
		/// </summary>
		private const string SelectChatsSql = "select chat.ROWID as id, handle.address as room_name, null as properties, null as participants, null as service_name, null as account_id, null as account_login, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, " +
"chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, " +
"handle.address as number, 0 as is_madrid from msg_group as chat left outer join " +
"(select group_id, group_concat(address, ';') as address from group_member group by group_id) " +
"as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, " +
"count(msg.ROWID) as msgcount, count(case when msg.read != 0 then 1 else NULL end) as unread_count, " +
"max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, " +
			"msg.date as date from message as msg where msg.is_madrid=0 group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id " +
"union select chat.ROWID as id, ifnull(chat.room_name, chat.chat_identifier) as room_name, chat.properties as properties, chat.participants as participants, chat.account_id as account_id, chat.account_login as account_login, chat.service_name as service_name, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, " +
"chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, " +
			"null as number, 1 is_madrid from madrid_chat as chat left outer join (select ifnull(msg.madrid_roomname,msg.madrid_handle) as chat_id, " +
"count(msg.ROWID) as msgcount, count(case when (msg.is_madrid != 0 and msg.madrid_flags = 4097) or (msg.is_madrid == 0 and msg.flags = 0) then 1 else NULL end) as unread_count, " +
"max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, " +
			"msg.date as date from message as msg where msg.is_madrid=1 group by ifnull(msg.madrid_roomname, msg.madrid_handle)) as chat_msg_stat on ifnull(chat.room_name,chat.chat_identifier)=chat_msg_stat.chat_id order by date desc, id desc";

		/// <summary>
		/// Joins every message to its group's ';'-joined member list, yet takes number from the
		/// message's own address column; no where clause limits it to SMS.
		/// </summary>
		private const string SelectSmsMessagesSql = "select message.ROWID as id, message.subject, message.text, message.date, " +
"message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account," +
"message.madrid_service as service,message.madrid_error as error,message.address as number, message.read as is_read, " +
"message.flags, message.is_madrid from message left outer join (select group_id, " +
"group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";

		private const string SelectSmsMessagesByChatSql = "select message.ROWID as id, message.subject, message.text, message.date, " +
"message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account," +
"message.madrid_service as service,message.madrid_error as error,message.address as number, message.read as is_read, " +
"message.flags, message.is_madrid from message left outer join (select group_id, " +
"group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id " +
" where message.is_madrid=0 and message.group_id=@chat_id";

		/// <summary>
		/// number falls back from madrid_handle to madrid_account, and is_from_me is 1 exactly when
		/// madrid_handle is null, so a message with no handle is reported as sent by the account.
		/// </summary>
		private const string SelectMadridMessagesSql = "select message.ROWID as id, message.subject, message.text, message.date, " +
"message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account," +
"message.madrid_service as service,message.madrid_error as error,ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, " +
"message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me from message ";

		private const string SelectMadridMessagesByChatSql = "select message.ROWID as id, message.subject, message.text, message.date, " +
"message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account," +
"message.madrid_service as service,message.madrid_error as error,ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, " +
"message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me from message " +
" where message.is_madrid=1 and ifnull(message.madrid_roomname,message.madrid_handle)=@chat_id";

		private const string SelectAttachmentsSql = "select attachment.ROWID as id, attachment.attachment_guid as guid, " +
"attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, attachment.transfer_state from madrid_attachment as attachment";

		private const string SelectAttachmentsByGuidSql = "select attachment.ROWID as id, attachment.attachment_guid as guid, " +
"attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, attachment.transfer_state from madrid_attachment as attachment where attachment.attachment_guid=@msg_id";

		/// <summary>
		/// Pieces of one message, skipping rows with a null content_id, ordered by content_id.
		/// </summary>
		private const string SelectMessagePiecesSql = "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";

		private const string SelectGroupMemberSql = "select * from group_member where group_id=@group_id and address=@address";

		/// <summary>
		/// Runs once before the first instance exists and registers read() and
		/// delete_attachment_path() with System.Data.SQLite, so connections opened afterwards can
		/// use them in SQL.
		/// </summary>
		static SMSDatabase()
		{
			SQLiteFunction.RegisterFunction(typeof(ReadFunction));
			SQLiteFunction.RegisterFunction(typeof(DeleteAttachmentPathFunction));
		}


		public SMSDatabase(Version version, string path)
		{
			this.iosVersion = version;
			this.databasePath = path;
			// The helper is created right away for the given path; whether the file exists is
			// checked only by Available.
			this.database = new SQLiteDbHelper(this.databasePath);
		}


		~SMSDatabase()
		{
			this.Dispose(false);
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}


		public void Dispose(bool disposing)
		{
			// The helper is released only when called with true; the finalizer passes false, so it
			// releases nothing.
			if (disposing)
			{
				if (this.database != null)
				{
					this.database.Dispose();
				}
			}
		}


		public void BeginTransaction()
		{
		}


		public void EndTransaction()
		{
		}


		public bool Available
		{
			// True when a file exists at the path; the database is neither opened nor checked.
			get { return File.Exists(this.databasePath); }
		}


		public IList<ChatInfo> GetChats()
		{
			// One ChatInfo per row of the all-chats query, in the order the query returns them.
			List<ChatInfo> list = new List<ChatInfo>();
			IList<MessageRow> rows = this.GetAllChatRows();
			foreach (MessageRow row in rows)
			{
				ChatInfo chat = new ChatInfo();
				row.CopyTo(chat);
				list.Add(chat);
			}
			return list;
		}


		public IList<ChatInfo> GetChatsByThreadID(ChatThread thread)
		{
			// A non-null but empty id list is seeded with the thread's own id so the SMS loop
			// below queries at least that group.
			if (thread.Key.GroupIds != null)
			{
				if (thread.Key.GroupIds.Count == 0)
				{
					thread.Key.GroupIds.Add(thread.Id);
				}
			}
			List<ChatInfo> list = new List<ChatInfo>();
			if (thread.IsMadrid)
			{
				// Madrid rows are looked up by chat identifier rather than by id.
				IList<MessageRow> madridRows = this.GetMadridChatRows(thread.ChatIdentifier);
				foreach (MessageRow row in madridRows)
				{
					ChatInfo chat = new ChatInfo();
					row.CopyTo(chat);
					chat.ThreadId = thread.Id;
					list.Add(chat);
				}
			}
			// The SMS lookup runs for every id in the list, Madrid threads included; each row gets
			// the thread's id as ThreadId.
			foreach (int groupId in thread.Key.GroupIds)
			{
				IList<MessageRow> smsRows = this.GetSmsChatRows(groupId);
				foreach (MessageRow row in smsRows)
				{
					ChatInfo chat = new ChatInfo();
					row.CopyTo(chat);
					chat.ThreadId = thread.Id;
					list.Add(chat);
				}
			}
			// Rows from several ids are merged with CompareChats; with a single id the query order
			// stands, so a Madrid thread's Madrid rows stay ahead of its SMS rows.
			if (thread.Key.GroupIds.Count > 1)
			{
				list.Sort(this.CompareChats);
			}
			return list;
		}


		public IList<MessageContent> GetMessageContents(Message message, string address, bool isGetJustDeliveredPart)
		{
			// Attachment GUIDs come from the message's attachment info blob; the matches for each
			// GUID are appended in GUID order, so BuildContents can pair the nth marker in the
			// text with the nth attachment.
			AttachmentInfo attachmentInfo = new AttachmentInfo(message.AttachmentInfo);
			List<MadridAttachment> attachments = new List<MadridAttachment>();
			foreach (string guid in attachmentInfo.Guids)
			{
				IList<MadridAttachment> found = this.GetAttachments(guid);
				if (found != null)
				{
					attachments.AddRange(found);
				}
			}
			IList<MessageContent> contents = this.BuildContents(message, address, isGetJustDeliveredPart, attachments);
			IList<MessagePieceRow> pieces = this.GetMessagePieces(message.Id);
			if (pieces != null)
			{
				if (pieces.Count > 0)
				{
					// Any piece row marks the message as MMS, which changes the caller's Message
					// object as well as filling the returned list.
					message.Service = MessageService.Mms;
					foreach (MessagePieceRow piece in pieces)
					{
						MessageContent content = new MessageContent();
						piece.CopyTo(message, content, address);
						contents.Add(content);
					}
				}
			}
			return contents;
		}


		public IList<string> GetUserAccounts()
		{
			List<string> list = new List<string>();
			try
			{
				string selectCmd = "select distinct account_id from madrid_chat";
				using (SQLiteDataReader reader = this.database.ExecuteReader(selectCmd, new SQLiteParameter[0]))
				{
					while (reader.Read())
					{
						string account_id = reader.IsDBNull(0) ? null : reader.GetString(0);
						// Null or empty account ids are skipped so that only named accounts
						// are returned.
						if (string.IsNullOrEmpty(account_id))
						{
							continue;
						}
						list.Add(account_id);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure is logged and the accounts read so far are returned, so callers get
				// a possibly partial list instead of an exception.
				MediaDbLog.Write(e);
			}
			return list;
		}


		public long GetDBModifiedTime()
		{
			return 0L;
		}


		private IList<MessageContent> BuildContents(Message message, string address, bool isGetJustDeliveredPart, IList<MadridAttachment> attachments)
		{
			List<MessageContent> list = new List<MessageContent>();
			if (message.Text != null && attachments != null && attachments.Count > 0)
			{
				int attachmentIndex = 0;
				StringBuilder text = new StringBuilder();
				foreach (char c in message.Text)
				{
					if (c == '\uFFFC')
					{
						if (text.Length > 0)
						{
							MessageContent textContent = new MessageContent();
							MadridAttachment textPart = new MadridAttachment(text.ToString());
							textPart.CopyTo(message, textContent, address, isGetJustDeliveredPart);
							list.Add(textContent);
							text.Remove(0, text.Length);
						}
						if (attachments.Count - 1 >= attachmentIndex)
						{
							MessageContent attachmentContent = new MessageContent();
							attachments[attachmentIndex].CopyTo(message, attachmentContent, address, isGetJustDeliveredPart);
							list.Add(attachmentContent);
						}
						// The index advances even when no attachment is left, so each later marker
						// still maps to its own position in the list.
						attachmentIndex++;
					}
					else
					{
						text.Append(c);
					}
				}
				// Text after the last marker becomes a final text part.
				if (text.Length > 0)
				{
					MessageContent lastContent = new MessageContent();
					MadridAttachment lastPart = new MadridAttachment(text.ToString());
					lastPart.CopyTo(message, lastContent, address, isGetJustDeliveredPart);
					list.Add(lastContent);
				}
			}
			return list;
		}


		private int Save(string table, DataItem item, object record)
		{
			int result = this.database.Save(table, item.State, record);
			// The new id has to be read right after the insert, before any other insert on the
			// connection, or it would pick up that row's id.
			if (item.State == RecordState.Added)
			{
				item.Id = this.GetLastInsertId();
			}
			return result;
		}


		public int SaveChat(ChatThread thread)
		{
			int result = 0;
			switch (thread.State)
			{
				case RecordState.Deleted:
					return this.DeleteChat(thread);

				case RecordState.Modified:
					// Existing threads are updated in place; BeforeSave runs before the record is
					// built from the thread.
					thread.BeforeSave();
					if (thread.IsMadrid)
					{
						MadridChatRecord madridChat = new MadridChatRecord(thread);
						result = this.Save(StringPool.Get(55201), thread, madridChat);
					}
					else
					{
						MsgGroupRecord group = new MsgGroupRecord(thread);
						result = this.Save(StringPool.Get(55224), thread, group);
					}
					break;

				case RecordState.Added:
					thread.BeforeSave();
					MessageService service = thread.Service;
					int madridChatId = 0;
					int groupId = 0;
					// The id list is rebuilt from the rows inserted below.
					thread.Key.GroupIds.Clear();
					if (service == MessageService.IMessage || service == MessageService.All)
					{
						MadridChatRecord madridChat = new MadridChatRecord(thread);
						// Inserts here go straight to the helper, so the new ids are read and
						// assigned by hand.
						result = this.database.Save(StringPool.Get(55201), thread.State, madridChat);
						madridChatId = this.GetLastInsertId();
						thread.Id = madridChatId;
						thread.Key.GroupIds.Add(madridChatId);
						// Only messages of the matching service get the new chat id; SaveMessage
						// later puts ChatId into part file paths.
						foreach (Message message in thread.Messages)
						{
							if (message.Service == MessageService.IMessage)
							{
								message.ChatId = madridChatId;
							}
						}
					}
					if (service == MessageService.Sms || service == MessageService.Mms || service == MessageService.All)
					{
						MsgGroupRecord group = new MsgGroupRecord(thread);
						result = this.database.Save(StringPool.Get(55224), thread.State, group);
						groupId = this.GetLastInsertId();
						// For service All both rows are inserted and thread.Id ends as the group
						// id: if the Madrid insert yields 7 and the group insert 12, Id is 12 and
						// GroupIds is [7, 12].
						thread.Id = groupId;
						thread.Key.GroupIds.Add(groupId);
						foreach (Message message in thread.Messages)
						{
							if (message.Service == MessageService.Sms || message.Service == MessageService.Mms)
							{
								message.ChatId = groupId;
							}
						}
						// One member object is reused across addresses; its ROWID is reset to 0
						// before each insert.
						GroupMemberRecord member = new GroupMemberRecord();
						foreach (string address in thread.Addresses)
						{
							// A member row already found for group.ROWID and this address skips
							// the insert and becomes the reused object.
							IList<GroupMemberRecord> members = this.GetGroupMembers(group.ROWID, address);
							if (members != null)
							{
								if (members.Count > 0)
								{
									member = members[0];
									continue;
								}
							}
							member.ROWID = 0;
							member.group_id = groupId;
							member.address = address;
							member.country = thread.Source.Device.Region.CountryCode;
							// The member's ROWID is taken only when the insert reports a saved
							// row; member saves do not change the method's result.
							if (this.database.Save(StringPool.Get(55243), RecordState.Added, member) > 0)
							{
								member.ROWID = this.GetLastInsertId();
							}
						}
					}
					break;
			}
			return result;
		}


		public int SaveMessage(Message message)
		{
			int result = 0;
			MessageRecord record;
			switch (message.State)
			{
				case RecordState.Deleted:
					return this.DeleteMessage(message);

				case RecordState.Modified:
					// Modified and Added build the same record; Save assigns message.Id only for
					// Added.
					record = new MessageRecord(message);
					result = this.Save(StringPool.Get(55268), message, record);
					break;

				case RecordState.Added:
					record = new MessageRecord(message);
					result = this.Save(StringPool.Get(55268), message, record);
					// Paths below use the message.Id just assigned by Save; IMessage parts get no
					// paths here.
					if (message.Service != MessageService.IMessage)
					{
						foreach (MessagePart part in message.Parts)
						{
							// The format arguments are ChatId & 255 (0 to 255), Id & 15 (0 to 15),
							// Id, PartIndex and, for the file path, the extension; ChatId 300 and
							// Id 37 give 44 and 5.
							part.FilePath = DevicePath.Combine(StringPool.Get(55283), string.Format(NumberFormatInfo.InvariantInfo, StringPool.Get(55344),
								message.ChatId & 255, message.Id & 15, message.Id, part.PartIndex, part.Extension));
							part.Content.PreviewPath = DevicePath.Combine(StringPool.Get(55283), string.Format(NumberFormatInfo.InvariantInfo, StringPool.Get(55395),
								message.ChatId & 255, message.Id & 15, message.Id, part.PartIndex));
						}
					}
					break;
			}
			return result;
		}


		public int SaveMessagePart(MessagePart part)
		{
			int result = 0;
			switch (part.State)
			{
				case RecordState.Deleted:
					return this.DeletePart(part);

				case RecordState.Modified:
					// Updates are written as a MadridAttachmentRecord for IMessage parts and as a
					// MessagePieceRecord otherwise.
					if (part.Message.Service == MessageService.IMessage)
					{
						MadridAttachmentRecord attachment = new MadridAttachmentRecord(part);
						result = this.Save(StringPool.Get(55454), part, attachment);
					}
					else
					{
						MessagePieceRecord piece = new MessagePieceRecord(part);
						result = this.Save(StringPool.Get(55489), part, piece);
					}
					break;

				case RecordState.Added:
					if (part.Message.Service == MessageService.IMessage)
					{
						if (part.MediaType != MediaType.Text)
						{
							MadridAttachmentRecord attachment = new MadridAttachmentRecord(part);
							result = this.Save(StringPool.Get(55454), part, attachment);
						}
						else
						{
							// IMessage text parts write no row; 1 is returned as if one row were
							// saved.
							result = 1;
						}
					}
					else
					{
						MessagePieceRecord piece = new MessagePieceRecord(part);
						if (part.MediaType != MediaType.Text)
						{
							// The companion record is saved first; both saves pass the part, so
							// part.Id ends as the piece's new id and the result is the piece
							// save's.
							MessagePieceRecord preview = new MessagePieceRecord(piece);
							result = this.Save(StringPool.Get(55489), part, preview);
						}
						result = this.Save(StringPool.Get(55489), part, piece);
					}
					break;
			}
			return result;
		}


		public int ClearAll()
		{
			// Runs the six ClearAllSql statements with no parameters and returns the helper's
			// count.
			return this.database.ExecuteNonQuery(ClearAllSql, EmptyParameters.Value);
		}


		private int DeleteChat(ChatThread thread)
		{
			// Madrid threads run the single Madrid statement, other threads both group statements,
			// each with the thread id bound under the same parameter name.
			if (thread.IsMadrid)
			{
				SQLiteParameter[] madridParameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(51371), thread.Id) };
				return this.database.ExecuteNonQuery(DeleteMadridChatSql, madridParameters);
			}
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(51371), thread.Id) };
			return this.database.ExecuteNonQuery(DeleteGroupSql, parameters);
		}


		private int DeleteMessage(Message message)
		{
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(51371), message.Id) };
			return this.database.ExecuteNonQuery(DeleteMessageSql, parameters);
		}


		private int DeletePart(MessagePart part)
		{
			// The message's service picks the attachment or the piece statement; the part id is
			// bound under the same name as the other deletes.
			if (part.Message.Service == MessageService.IMessage)
			{
				SQLiteParameter[] madridParameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(51371), part.Id) };
				return this.database.ExecuteNonQuery(DeleteMadridAttachmentSql, madridParameters);
			}
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(51371), part.Id) };
			return this.database.ExecuteNonQuery(DeleteMessagePieceSql, parameters);
		}


		private int GetLastInsertId()
		{
			// SQLite keeps the last insert rowid per connection, so this must follow the insert it
			// is meant for; the 64-bit value is narrowed to int to match the int ids.
			return (int)this.database.GetLastInsertRowId();
		}


		public int GetMessageCount()
		{
			return Convert.ToInt32(this.database.ExecuteScalar(StringPool.Get(55510)));
		}


		private IList<GroupMemberRecord> GetGroupMembers(int groupId, string address)
		{
			// Group id and address are bound under two separate names; an empty result means no
			// such member row yet.
			SQLiteParameter[] parameters = new SQLiteParameter[]
			{
				new SQLiteParameter(StringPool.Get(8957), groupId),
				new SQLiteParameter(StringPool.Get(55713), address)
			};
			return this.database.Query<GroupMemberRecord>(StringPool.Get(55567), parameters);
		}


		private IList<ChatRow> GetChatRows()
		{
			// Reads into ChatRow, whereas GetAllChatRows reads its chat query into MessageRow.
			return this.database.Query<ChatRow>(StringPool.Get(55730));
		}


		private IList<MessageRow> GetMadridChatRows(string chatIdentifier)
		{
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(61090), chatIdentifier) };
			return this.database.Query<MessageRow>(StringPool.Get(59756), parameters);
		}


		private IList<MessageRow> GetAllChatRows()
		{
			return this.database.Query<MessageRow>(StringPool.Get(61107));
		}


		private IList<MessageRow> GetSmsChatRows(int groupId)
		{
			// Uses the same parameter name as GetMadridChatRows, here bound to the numeric group
			// id instead of a chat identifier.
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(61090), groupId) };
			return this.database.Query<MessageRow>(StringPool.Get(62151), parameters);
		}


		private IList<MadridAttachment> GetAttachments(string guid)
		{
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(63831), guid) };
			return this.database.Query<MadridAttachment>(StringPool.Get(63307), parameters);
		}


		private IList<MessagePieceRow> GetMessagePieces(int messageId)
		{
			SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringPool.Get(63831), messageId) };
			// Shares the parameter name used by GetAttachments, bound here to a message id.
			return this.database.Query<MessagePieceRow>(StringPool.Get(63846), parameters);
		}
	}
}
