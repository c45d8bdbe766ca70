/*
 * Declares the custom SQLite scalar functions that DBSql_V2 registers in its static constructor,
 * and the field-only row classes it reads from and writes to the message database. Query results
 * come back as ASQV and TSQV rows. CSQV, YSQV_V3, HSQV_V3, HSQV and the three join classes are
 * filled in memory and passed to SaveRecord for inserts and updates. HSQV is the only class here
 * that fills itself: it copies an AttachmentItem's content data into attachment columns, rewrites
 * a path prefix and picks a type identifier. Field names follow the column aliases in the select
 * statements of DBSql_V2.cs, such as chat_id, id, number and numberex.
 */
using System;
using System.Data.SQLite;
using System.Xml.Serialization;
using WUL.Database;
using WUL.Database.SQLite;
using WUL.Serialization.Xml;

using EVLENO.IOSBackup;
using WUL.Configuration;

namespace EVLENO.IOSBackup.Database
{
    internal sealed partial class DBSql_V2
    {
        #region Internal Types

        /// <summary>
        /// Scalar SQL function read(x) returns its one argument converted with Convert.ToInt32.
        /// When no argument arrives it returns the fixed value 33 instead.
        /// </summary>
        [SQLiteFunction(Arguments = 1, Name = "read", FuncType = FunctionType.Scalar)]
        public class SQLReadFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if(args.Length < 1)
                    return 33;
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Scalar SQL function delete_attachment_path(x) returns its argument as text, and an empty
        /// string when no argument arrives.
        /// </summary>
        [SQLiteFunction(Arguments = 1, Name = "delete_attachment_path", FuncType = FunctionType.Scalar)]
        public class SQLDeleteAttachmentPathFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                    return String.Empty;

                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// Scalar SQL function before_delete_attachment_path(size, path) returns true only when the
        /// first argument converts to a positive Int32 and the second has non-empty text. For
        /// example, (2048, 'a.jpg') gives true, (0, 'a.jpg') gives false, and a non-numeric size
        /// makes the conversion throw, which is caught and gives false.
        /// </summary>
        [SQLiteFunction(Arguments = 2, Name = "before_delete_attachment_path", FuncType = FunctionType.Scalar)]
        public class BeforeSQLDeleteAttachmentPathFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                // Starts as true; every failed check and every exception turns it to false.
                bool needCleanup = true;

                if (args.Length < 2)
                    return false;

                try
                {
                    // SQLite integers above Int32.MaxValue, such as 3000000000, make
                    // Convert.ToInt32 throw OverflowException. The catch below turns that into
                    // false.
                    int total_bytes = Convert.ToInt32(args[0]);
                    if (String.IsNullOrEmpty(args[1].ToString()) || total_bytes <= 0)
                    {
                        needCleanup = false;
                    }
                }
                catch
                {
                    needCleanup = false;
                }

                return needCleanup;
            }
        }

        #endregion

        #region Chat
        
        [XmlRoot("chat")]
        internal partial class CSQV
        {
            /// <summary>
            /// ROWID is the chat key. For updates, SaveChat builds an original and a current CSQV
            /// from the chat. When adding, it reads guid, chat_identifier and service_name from the
            /// current one.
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
        
        /// <summary>
        /// Chat row filled by GetASQVChats. Unlike CSQV it also carries message totals and
        /// participant numbers next to the chat columns.
        /// </summary>
        internal class ASQV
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
        }

        #endregion
        #region Message

        internal partial class TSQV
        {
            /// <summary>
            /// chat_id is the value GetChats(ChatItem) compares against the chat's ThreadIds to
            /// pick rows out of the cached list.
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
            public long date; public long date_read; public long date_delivered;
            public bool is_read; public int error;
            public int flags;
            public bool is_from_me; public bool is_sent;
            public byte[] attributedBody; public byte[] attachmentInfo;
        }

        /// <summary>
        /// Attachment row that SaveAttachment writes for both added and modified attachments. The
        /// constructor derives every column from the AttachmentItem and its content data.
        /// </summary>
        internal class HSQV
        {
            public int ROWID;
            public string guid;

            public long created_date; public long start_date;
            public string filename;
            public string uti; public string mime_type;
            public int transfer_state; public int is_outgoing;
            public byte[] user_info;

            public string transfer_name; public long total_bytes;

            public HSQV(AttachmentItem attachment)
            {
                ContentData data = attachment.Data;

                this.ROWID = data.id;
                this.guid = data.Guid;
                // Both times go through TimeConverter.ToAppleTime and are cast to long, so any
                // fractional part is dropped.
                this.created_date = (long)TimeConverter.ToAppleTime(data.createTime); this.start_date = (long)TimeConverter.ToAppleTime(data.modifiedTime);
                this.filename = data.path;
                if (!String.IsNullOrEmpty(this.filename))
                {
                    // Only paths that begin with the first prefix string have it swapped for the
                    // second through PathHelper.Combine. Every other path is stored unchanged.
                    if (this.filename.StartsWith(Strings.Get(55078)))
                        this.filename = PathHelper.Combine(Strings.Get(101723), this.filename.Substring(Strings.Get(55078).Length));
                }
                this.transfer_name = data.text;
                // The MIME type takes priority over the extension. When both are empty, uti stays
                // null.
                if (!String.IsNullOrEmpty(data.mimeType))
                    this.uti = UtiConverter.FromMimeType(data.mimeType);
                else if (!String.IsNullOrEmpty(data.extension))
                    this.uti = UtiConverter.FromExtension(data.extension);
                this.mime_type = data.mimeType;
                // Every row gets transfer_state 5 and is_outgoing 0, whatever the attachment's own
                // state.
                this.transfer_state = 5;
                this.is_outgoing = 0;
                this.total_bytes = data.fileSize;
                // A zero file size falls back to the item's Size, so fileSize 0 with Size 4096
                // stores 4096.
                if (this.total_bytes == 0)
                    this.total_bytes = attachment.Size;
            }
        }

        #endregion
        #region Handle

        /// <summary>
        /// Handle row that SelectHandle returns and AddHandle caches. A ROWID of 0 marks a handle
        /// whose insert did not yield a row id, and callers then skip its join rows.
        /// </summary>
        internal class HSQV_V3
        {
            public int ROWID;
            public string id;
            public string country;
            public string service;
            public string uncanonicalized_id;
        }

        #endregion
        #region ChatMessageJoin

        /// <summary>
        /// Join row linking a message to its chat. SaveMessage writes it only after the message
        /// insert affected a row.
        /// </summary>
        internal class ESQV_V3
        {
            public int chat_id;
            public int message_id;
        }

        #endregion
        #region ChatHandleJoin

        /// <summary>
        /// Join row linking a chat to a handle. Both save paths call ExistChatHandle before
        /// inserting it, so no duplicate pair is written from here.
        /// </summary>
        internal class KSQV_V3
        {
            public int chat_id;
            public int handle_id;
        }

        #endregion
        #region MessageAttachmentJoin

        /// <summary>
        /// Join row linking a message to an attachment. SaveAttachment writes it after the
        /// attachment insert, using the ids the inserts produced.
        /// </summary>
        public class FSQV_V3
        {
            public int message_id;
            public int attachment_id;
        }

        #endregion
        #region Message

        internal partial class YSQV_V3
        {
            public int ROWID;            
            public string guid;
            public string text;
            public int replace;
            public string service_center;
            /// <summary>
            /// SaveMessage overwrites handle_id with the resolved handle's ROWID. When no handle is
            /// resolved, the value set when the row was built stays.
            /// </summary>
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
        }

        #endregion
    }
}
