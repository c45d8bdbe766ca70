/*
 * Reads and writes an SQLite message database file. Reading fills ZVB and YVB objects from message
 * and msg_pieces rows. Writing saves groups, chats and pieces according to each item's FAB value:
 * IWH.Z runs the matching SPbyDelete statement list, IWH.EB saves the row, and IWH.CB saves it and
 * reads the new row ID back into the item. A static constructor registers two custom SQL
 * functions, and each instance uses one ZKK connection that Dispose releases. DB on an AYF with
 * IWH.CB writes the new group ID into each chat's SP, and EB later uses SP to build message paths,
 * so a group is written before its chats.
 */
#region /**********<Using>**********/
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using IXNELIN.ZALRELIN.Device;
using IXNELIN.ZALRELIN.Device.Build;
using IXNELIN.ZALRELIN.Device.Build.Extractors;
using IXNELIN.ZALRELIN.Device.Extractor;
using IXNELIN.ZALRELIN.Device.Material;
using IXNELIN.ZALRELIN.Device.Output;
using IXNELIN.ZALRELIN.VirtualFileSystem;
using IXNELIN.WUL.Zip;
#endregion /**********</Using>**********/

namespace IXNELIN.ZALRELIN.Device.Ios
{
    /// <summary>
    /// iOS SMS database provider.
    /// </summary>
    sealed class FVF : BTF, IDisposable
    {
        #region CFFs
        /// <summary>
        /// Scalar SQL function "read" that returns its argument converted to Int32, or the fixed
        /// value 33 if no argument arrives; an argument that Convert.ToInt32 rejects throws and
        /// fails the statement.
        /// </summary>
        [SQLiteFunction(Name = "read", FuncType = FunctionType.Scalar, Arguments = 1)]
        private class ReadFunction : SQLiteFunction
        {
            public ReadFunction()
            {
            }

            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                    return 33;
                return System.Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Returns its single argument as a string, so in SQL it hands the path through unchanged;
        /// with no argument it yields an empty string.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", FuncType = FunctionType.Scalar, Arguments = 1)]
        private class DeleteAttachmentPathFunction : SQLiteFunction
        {
            public DeleteAttachmentPathFunction()
            {
            }

            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                    return string.Empty;
                return System.Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// Returns true only when the first argument converts to a positive integer and the second
        /// has non-empty text; a conversion failure or a null second argument lands in the catch
        /// and gives false. Example: (5, "a.jpg") gives true, while (0, "a.jpg") or (5, "") gives
        /// false.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", FuncType = FunctionType.Scalar, Arguments = 2)]
        private class BeforeDeleteAttachmentPathFunction : SQLiteFunction
        {
            public BeforeDeleteAttachmentPathFunction()
            {
            }

            public override object Invoke(object[] args)
            {
                bool retVal = true;
                if (args.Length < 2)
                    return false;
                try
                {
                    int num = Convert.ToInt32(args[0]);
                    if (string.IsNullOrEmpty(args[1].ToString()) || num <= 0)
                        retVal = false;
                }
                catch
                {
                    retVal = false;
                }
                return retVal;
            }
        }
        #endregion


        /// <summary>
        /// Runs once, before FVF is first used, so statements on connections opened afterwards can
        /// call read() and delete_attachment_path(); holding the lock on ZKK.I serializes the
        /// registration with any other code that locks the same object.
        /// </summary>
        static FVF()
        {
            object syncRoot = ZKK.I;
            System.Threading.Monitor.Enter(syncRoot);
            try
            {
                SQLiteFunction.RegisterFunction(typeof(ReadFunction));
                SQLiteFunction.RegisterFunction(typeof(DeleteAttachmentPathFunction));
            }
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }


        private Version ios_version;
        private string _databasePath;
        /// <summary>
        /// Every query and write goes through this one connection; it is created in the constructor
        /// and released only by Dispose(true).
        /// </summary>
        private ZKK db;


        /// <summary>
        /// Each array is a list of statements that db.I runs in sequence; ExecuteSQL binds the
        /// item's TB as the only parameter, while GB runs SPbyDeleteMessage with no parameters.
        /// </summary>
        private static readonly string[] SPbyDeleteMessageByMsgID = new string[]
        {
            VZF.I(77730),
            VZF.I(77805)
        };
        private static readonly string[] SPbyDeleteChatEx = new string[]
        {
            VZF.I(77892)
        };
        private static readonly string[] SPbyDeleteNumber = new string[]
        {
            VZF.I(78054)
        };
        private static readonly string[] SPbyDeleteMessage = new string[]
        {
            VZF.I(78178),
            VZF.I(78221),
            VZF.I(78270),
            VZF.I(78368)
        };

        private const string SP_COUNT_SMS = "select count(*) from message";
        /// <summary>
        /// For each msg_group row, joins the ';'-separated member addresses with per-group totals:
        /// msgcount, an unread_count of rows whose read is 0, and lastmsgid as the highest ROWID.
        /// Because max() is the only min/max aggregate, SQLite takes text, subject and date from
        /// that newest row, and the ordering lists the latest group first.
        /// </summary>
        private const string SP_GET_CHATS = "select chat.ROWID as id, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, handle.address as number from msg_group as chat left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, count(case when msg.read == 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id order by date desc, id desc";
        /// <summary>
        /// The join produces the group's concatenated addresses, but number is taken from the
        /// message's own address column.
        /// </summary>
        private const string SP_GET_MESSAGES = "select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";
        private const string SP_GET_MESSAGES_BY_CHATID = "select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id  where message.group_id=@chat_id";
        /// <summary>
        /// Only pieces that have a content_id are returned, in ascending content_id order.
        /// </summary>
        private const string SP_GET_MESSAGE_ATTSCHMENT_BY_MSGID = "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";
        private const string SP_GET_GROUP_MEMBER = "select * from group_member where group_id=@group_id and address=@address";





        public FVF(string databasePath, Version ios_version)
        {

            this.ios_version = ios_version;
            this._databasePath = databasePath;

            this.db = new ZKK(this._databasePath, SQLiteConnectionFlags.LogCallbackException);
        }

        /// <summary>
        /// Calls Dispose(false), which leaves db alone because other managed objects may already be
        /// finalized at this point.
        /// </summary>
        ~FVF()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            // 必须为true
            Dispose(true);
            // 通知垃圾回收机制不再调用终结器（Finalize）
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The connection is released only on explicit disposal; the finalizer path does nothing
        /// here.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // 如果 disposing 为 true，说明此方法被调用者显式调用
            if (disposing)
            {
                // 实施托管对象的释放。由调用者显式释放。
                if (this.db != null)
                {
                    this.db.Dispose();
                }
            }
        }

        public void JB()
        {
        }

        public void KB()
        {
        }





        #region Delete
        /// <summary>
        /// Each ExecuteSQL overload follows the same pattern: it binds the item's TB under one
        /// parameter name and returns db.I's result for its statement list.
        /// </summary>
        private int ExecuteSQL(AYF item)
        {
            ZKK db = this.db;
            string[] list = SPbyDeleteMessageByMsgID;
            SQLiteParameter[] paramList = new SQLiteParameter[]
            {
                new SQLiteParameter(VZF.I(63517), item.TB)
            };
            return db.I(list, paramList);
        }

        private int ExecuteSQL(XXF item)
        {
            ZKK db = this.db;
            string[] list = SPbyDeleteChatEx;
            SQLiteParameter[] paramList = new SQLiteParameter[]
            {
                new SQLiteParameter(VZF.I(63517), item.TB)
            };
            return db.I(list, paramList);
        }

        private int ExecuteSQL(YXF item)
        {
            ZKK db = this.db;
            string[] list = SPbyDeleteNumber;
            SQLiteParameter[] paramList = new SQLiteParameter[]
            {
                new SQLiteParameter(VZF.I(63517), item.TB)
            };
            return db.I(list, paramList);
        }

        /// <summary>
        /// Reads the connection's last insert ID, so it must run right after the insert it belongs
        /// to, before any other write on this connection.
        /// </summary>
        private int GetNewestInsertID()
        {
            return (int)this.db.I();
        }

        #endregion

        #region I
        /// <summary>
        /// Checks only that the file at the constructor's path exists, not that it opens as a
        /// database.
        /// </summary>
        public bool I
        {
            get
            {
                return File.Exists(this._databasePath);
            }
        }
        #endregion

        #region I

        /// <summary>
        /// Reads rows with GetMessages in query order and copies each into a new ZVB through
        /// MessageRow.I.
        /// </summary>
        public IList<ZVB> BB()
        {
            List<ZVB> items = new List<ZVB>();
            IList<MessageRow> list = GetMessages();

            foreach (MessageRow info in list)
            {
                ZVB item = new ZVB();
                info.I(item);

                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// An empty BT.I is seeded with the group's own TB so that the group's rows are read; this
        /// changes the caller's list. BT.I must not be null, because the loop reads it in either
        /// case. Each message gets Z = group.TB, so with BT.I = {7, 12} and TB = 7, messages found
        /// under 7 and 12 all carry Z = 7.
        /// </summary>
        public IList<ZVB> BB(AYF group)
        {
            if (group.BT.I != null)
            {
                if (group.BT.I.Count == 0)
                {
                    group.BT.I.Add(group.TB);
                }
            }

            List<ZVB> items = new List<ZVB>();
            foreach (int rowid in group.BT.I)
            {
                IList<MessageRow> list = GetMessagesByChatId(rowid);

                foreach (MessageRow info in list)
                {
                    ZVB item = new ZVB();
                    info.I(item);
                    item.Z = group.TB;

                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Looks up pieces by chat.TB and marks chat.NP as GEI.Z only when at least one is found; a
        /// null or empty result leaves the chat unchanged and returns an empty list.
        /// </summary>
        public IList<YVB> CB(XXF chat, string path, bool value)
        {
            List<YVB> items = new List<YVB>();
            IList<MessagePieceRow> list = GetMessagePieces(chat.TB);
            if (list != null)
            {
                if (list.Count > 0)
                {
                    chat.NP = GEI.Z;
                    foreach (MessagePieceRow info in list)
                    {
                        YVB item = new YVB();
                        info.I(chat, item, path);
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        public IList<string> HB()
        {
            return null;
        }

        public long IB()
        {
            return 0;
        }
        #endregion




        #region CB
        /// <summary>
        /// Writes obj through YTB.I using the item's FAB, and for IWH.CB stores the new row ID in
        /// sbi.TB; the return value is YTB.I's result, not the row ID.
        /// </summary>
        private int SaveItem(string SQL, SBI sbi, object obj)
        {
            int retVal = YTB.I(this.db, SQL, sbi.FAB, obj);
            if (sbi.FAB == IWH.CB)
            {
                sbi.TB = GetNewestInsertID();
            }
            return retVal;
        }

        /// <summary>
        /// Any FAB value other than IWH.Z, IWH.EB and IWH.CB writes nothing and returns 0.
        /// </summary>
        public int DB(AYF item)
        {
            int insertID = 0;
            switch (item.FAB)
            {
                case IWH.Z:
                    return ExecuteSQL(item);
                case IWH.EB:
                    {
                        item.OHB();

                        MsgGroup group = new MsgGroup(item);
                        insertID = SaveItem(VZF.I(68835), item, group);
                        break;
                    }
                case IWH.CB:
                    {
                        item.OHB();

                        // Cleared so that after the insert BT.I holds just the new row ID, which
                        // BB(AYF) later uses to read this group's messages.
                        item.BT.I.Clear();
                        MsgGroup group = new MsgGroup(item);

                        // Takes the same steps as SaveItem but keeps the ID in a local, so it can
                        // also go into item.TB, BT.I and each chat's SP.
                        insertID = YTB.I(this.db, VZF.I(68835), item.FAB, group);
                        int rowID = GetNewestInsertID();

                        item.TB = rowID;
                        item.BT.I.Add(rowID);

                        // EB reads SP when it builds message paths, so these chats must be written
                        // after this point.
                        foreach (XXF chat in item.HBB)
                        {
                            chat.SP = rowID;
                        }


                        // A single GroupMember instance is reused for each address that needs
                        // inserting; its fields are reset before every insert.
                        GroupMember member = new GroupMember();
                        string[] strArray = item.BQ;
                        int num;

                        for (num = 0; num < strArray.Length; num++)
                        {
                            string str = strArray[num];
                            // An address that the lookup already finds for the group is skipped,
                            // so only new addresses get a group_member row.
                            IList<GroupMember> list = GetGroupMembers(group.ROWID, str);
                            if (list != null)
                            {
                                if (list.Count > 0)
                                {
                                    member = list[0];
                                    continue;
                                }
                            }


                            member.ROWID = 0;
                            member.group_id = rowID;
                            member.address = str;
                            // The same country value, taken from the item, is written for every
                            // member.
                            member.country = item.IGB.PS.SC.RFB;

                            // The member's ROWID is refreshed only when YTB.I reports more than
                            // zero.
                            if (YTB.I(this.db, VZF.I(68854), IWH.CB, member) > 0)
                            {
                                member.ROWID = GetNewestInsertID();
                            }
                        }

                        break;
                    }
            }
            // For IWH.CB this is YTB.I's result from the group write; the row ID itself is in
            // item.TB.
            return insertID;
        }

        /// <summary>
        /// For IWH.CB, SaveItem sets item.TB before the loop runs, and the paths built in the loop
        /// depend on that value.
        /// </summary>
        public int EB(XXF item)
        {
            int insertID = 0;
            switch (item.FAB)
            {
                case IWH.Z:
                    return ExecuteSQL(item);
                case IWH.EB:
                    {
                        MadridChat chat = new MadridChat(item);
                        insertID = SaveItem(VZF.I(68879), item, chat);
                        break;
                    }
                case IWH.CB:
                    {
                        MadridChat chat = new MadridChat(item);
                        insertID = SaveItem(VZF.I(68879), item, chat);

                        foreach (YXF message in item.FBB)
                        {
                            // Both paths come from RPK.AB with the same base and invariant-culture
                            // formatting: the low 8 bits of SP, the low 4 bits of TB, TB itself
                            // and the message's NHB, with MB added for LB only. Example: SP = 300
                            // and TB = 27 give 44 and 11 as the first two values.
                            message.LB = RPK.AB(VZF.I(68894), string.Format(NumberFormatInfo.InvariantInfo, VZF.I(68955), item.SP & 0xFF, item.TB & 0xF, item.TB, message.NHB, message.MB));
                            message.BT.BB = RPK.AB(VZF.I(68894), string.Format(NumberFormatInfo.InvariantInfo, VZF.I(69006), item.SP & 0xFF, item.TB & 0xF, item.TB, message.NHB));
                        }
                        break;
                    }
            }

            return insertID;
        }

        /// <summary>
        /// For IWH.CB, a piece whose PB is not MediaType.IB first gets a preview row, then its own
        /// row; both go through SaveItem, so item.TB and the return value come from the second
        /// write.
        /// </summary>
        public int FB(YXF item)
        {
            int insertID = 0;
            switch (item.FAB)
            {
                case IWH.Z:
                    return ExecuteSQL(item);
                case IWH.EB:
                    {
                        MsgPiece piece = new MsgPiece(item);
                        insertID = SaveItem(VZF.I(69100), item, piece);
                        break;
                    }
                case IWH.CB:
                    {
                        MsgPiece piece = new MsgPiece(item);
                        if (item.PB != MediaType.IB)
                        {
                            // The copy points preview_part at the source piece's part_id and has
                            // an empty content_type.
                            MsgPiece preview = new MsgPiece(piece);
                            insertID = SaveItem(VZF.I(69100), item, preview);
                        }
                        insertID = SaveItem(VZF.I(69100), item, piece);
                        break;
                    }
            }

            return insertID;
        }
        #endregion

        // 清空
        public int GB()
        {
            // The callback runs ExecuteNonQuery for each SPbyDeleteMessage statement in turn; the
            // result is whatever db.I returns.
            return this.db.I(SPbyDeleteMessage, (db) => db.ExecuteNonQuery());
        }



        public int Z()
        {
            // Convert.ToInt32 turns a null scalar into 0 but throws on DBNull.
            return Convert.ToInt32(this.db.I(VZF.I(69121)));
        }

        private IList<GroupMember> GetGroupMembers(int group_id, string address)
        {
            // Each of these helpers binds named parameters and maps the result rows into T through
            // db.I<T>; the row classes' field names match the column aliases the queries produce.
            return this.db.I<GroupMember>(VZF.I(69178), new SQLiteParameter(VZF.I(12151), group_id), new SQLiteParameter(VZF.I(69324), address));
        }

        private IList<ChatRow> GetChats()
        {
            return this.db.I<ChatRow>(VZF.I(123843));
        }

        private IList<MessageRow> GetMessages()
        {
            return this.db.I<MessageRow>(VZF.I(125421));
        }

        private IList<MessageRow> GetMessagesByChatId(int group_id)
        {
            return this.db.I<MessageRow>(VZF.I(126039), new SQLiteParameter(VZF.I(74701), group_id));
        }

        private IList<MessagePieceRow> GetMessagePieces(int chat_id)
        {
            return this.db.I<MessagePieceRow>(VZF.I(77457), new SQLiteParameter(VZF.I(77442), chat_id));
        }

        #region Rows
        /// <summary>
        /// Apart from subject, the field names match SP_GET_CHATS's column aliases, one to one.
        /// </summary>
        internal class ChatRow
        {
            public int id;
            public int msgcount;
            public int unread_count;
            public int lastmsgid;
            public string number;
            public string text;
            public long date;
        }

        /// <summary>
        /// Fields match SP_GET_MESSAGES's aliases; is_read receives the message's read column.
        /// </summary>
        internal class MessageRow
        {
            public int id;
            public string subject;
            public string text;
            public string number;
            public long date;
            public bool is_read;
            public int flags;
        }

        /// <summary>
        /// Read-side shape of msg_pieces rows; MsgPiece is the shape used for writing them.
        /// </summary>
        internal class MessagePieceRow
        {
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

        /// <summary>
        /// The XmlRoot name matches the msg_group table that the chat query reads.
        /// </summary>
        [System.Xml.Serialization.XmlRoot("msg_group")]
        internal class MsgGroup
        {
            public int ROWID;
            public int type;
            public int newest_message;
            public int unread_count;
            public int hash;


            /// <summary>
            /// Builds a key from the last four characters of each number (shorter numbers kept
            /// whole), joined in order, then hashes its UTF-8 bytes. Example: {"5551234", "99"}
            /// gives "123499". A null or empty array gives 0; elements must be non-null.
            /// </summary>
            private int hash_number(string[] array)
            {
                if (array != null)
                {
                    if (array.Length > 0)
                    {
                        StringBuilder tmpArray = new StringBuilder();

                        foreach (string number in array)
                        {
                            if (number.Length > 4)
                                tmpArray.Append(number.Substring(number.Length - 4));
                            else
                                tmpArray.Append(number);
                        }

                        return this.hash_number(Encoding.UTF8.GetBytes(tmpArray.ToString()));
                    }
                }
                return 0;
            }


            /// <summary>
            /// FNV-1a: start at 2166136261, XOR in each byte, then multiply by 16777619. num is a
            /// long, so in the default unchecked context it wraps at 64 bits, but the final int
            /// cast keeps the low 32 bits, which depend only on each step's low 32 bits, so the
            /// result equals 32-bit FNV-1a. Null or empty input gives 0.
            /// </summary>
            private int hash_number(byte[] array)
            {
                if (array != null)
                {
                    if (array.Length > 0)
                    {
                        long num = (long)2166136261L;
                        int i = 0;
                        for (i = 0; i < array.Length; i++)
                        {
                            num = 16777619L * (num ^ array[i]);
                        }

                        return (int)num;
                    }
                }
                return 0;
            }
        }

        [System.Xml.Serialization.XmlRoot("msg_pieces")]
        internal class MsgPiece
        {
            /// <summary>
            /// Builds the preview row that FB writes before a non-IB piece; ROWID stays 0.
            /// </summary>
            public MsgPiece(MsgPiece attachment)
            {
                message_id = (attachment.message_id);
                part_id = (attachment.part_id);
                preview_part = (attachment.part_id);
                content_type = (string.Empty);
                version = (1);
            }

            /// <summary>
            /// Takes ROWID and content_loc from the message's BT, and the piece's content_type from
            /// NB.
            /// </summary>
            public MsgPiece(YXF message)
            {
                YVB vb = message.BT;
                ROWID = vb.I;
                message_id = (message.NHB.TB);
                content_loc = vb.Z;
                content_type = (message.NB);


                // A non-negative NHB gives a zero-based part_id and a one-based content_id as
                // text: NHB 0 gives part_id 0 and content_id "1". A negative NHB leaves part_id at
                // 0 and content_id null, and the constant attachment query skips rows whose
                // content_id is null.
                int nHB = message.NHB;
                if (nHB >= 0)
                {
                    part_id = nHB;
                    content_id = ((nHB + 1).ToString());
                }
                // 文本
                if (string.IsNullOrEmpty(message.NB) || message.PB == MediaType.IB)
                {
                    flags = 4; //  包含文本
                    if (!string.IsNullOrEmpty(vb.CB))
                    {
                        data = Encoding.UTF8.GetBytes(vb.CB);
                    }
                }

                // preview_part is -1 on pieces built from a message, while the copy constructor
                // sets it to a part_id.
                version = (1);
                preview_part = -1;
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

        /// <summary>
        /// 会话消息群组
        /// </summary>
        [System.Xml.Serialization.XmlRoot("group_member")]
        internal class GroupMember
        {
            /// <summary>
            /// ROWID is 0 before the insert and is replaced by the new ID once YTB.I succeeds.
            /// </summary>
            public int ROWID;
            public int group_id;
            public string address;
            public string country;
        }

        [System.Xml.Serialization.XmlRoot("madrid_chat")]
        internal class MadridChat
        {
            /// <summary>
            /// Filled from an XXF when EB writes a chat; SaveItem then stores its new row ID in the
            /// XXF's TB.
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
        }

        public enum WUF
        {
            I = 0x00000000,
            Z = 0x00000000,
            AB = 0x00000002,
            BB = 0x00000003,
            CB = 0x00000005,
            DB = 0x00000021,
            EB = 0x00000023,
            FB = 0x00004003,
        }

        [System.Xml.Serialization.XmlRoot("madrid_attachment")]
        internal class MadridAttachment
        {
            /// <summary>
            /// Row shape for madrid_attachment; message_id is the ROWID of the message the
            /// attachment belongs to.
            /// </summary>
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
        #endregion
    }
}
