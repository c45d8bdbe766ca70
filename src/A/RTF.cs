/*
 * Reads and writes a SQLite message database through one ZKK connection, opened on the file path
 * given to the constructor. Read methods run the SQL held in the constant fields and turn the rows
 * (ETF, CTF, FTF) into ZVB or YVB objects. The write methods DB, EB and FB dispatch on FAB to
 * insert, update or delete, choosing a row class and table from the item's NP or NHB. Inserts read
 * the new ROWID back through NB and store it on the item, which later writes rely on: DB gives the
 * chat's messages the new chat id in SP, and EB and FB use the message's TB. So a chat is written
 * before its messages, and a message before its attachments. Nested classes give the row shapes
 * for each table, plus SQLite scalar functions registered in the static constructor.
 */
using ZALRELIN.BFF;
using ZALRELIN.Device;
using A;
using ZALRELIN.QU;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using WCG;

namespace A
{
    /// <summary>
    /// SMS/Attachment数据库。
    /// </summary>
    internal sealed partial class RTF : BTF, IDisposable
    {
        #region 字段定义

        /// <summary>
        /// Stored from the constructor's Version argument.
        /// </summary>
        private Version ve = null;
        private string vf = null;
        /// <summary>
        /// The single connection that every query, insert and delete in this class goes through;
        /// Dispose releases it.
        /// </summary>
        private ZKK vg = null;

        private static readonly string[] vh = null;
        /// <summary>
        /// Statements for deleting a madrid_chat row and clearing is_madrid on messages whose
        /// madrid_roomname equals that chat's chat_identifier, run by LB(AYF) when NHB holds.
        /// </summary>
        private static readonly string[] vi = null;
        /// <summary>
        /// Statements for deleting a msg_group row and all group_member rows with that group_id,
        /// run by LB(AYF) when NHB is false.
        /// </summary>
        private static readonly string[] vj = null;
        /// <summary>
        /// Deletes one madrid_attachment row; LB(YXF) uses it when the owning message's NP is
        /// GEI.CB.
        /// </summary>
        private static readonly string[] vk = null;
        /// <summary>
        /// Deletes one msg_pieces row; LB(YXF) uses it for messages whose NP is not GEI.CB.
        /// </summary>
        private static readonly string[] vl = null;
        /// <summary>
        /// Statement list run by GB in one call to vg.I together with GHG.I.
        /// </summary>
        private static readonly string[] vm = null;

        // 消息总数。
        private const string vn = @"select count(*) from message";

        // 聊天列表，按照 date 排序
        private const string vo =
            @"select chat.ROWID as id, handle.address as room_name, null as properties, null as participants, null as service_name, null as account_id, null as account_login, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, handle.address as number, 0 as is_madrid from msg_group as chat left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, count(case when msg.read = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg where msg.is_madrid=0 group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id union select chat.ROWID as id, ifnull(chat.room_name, chat.chat_identifier) as room_name, chat.properties as properties, chat.participants as participants, chat.service_name as service_name, chat.account_id as account_id, chat.account_login as account_login, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, null as number, 1 is_madrid from madrid_chat as chat left outer join (select ifnull(msg.madrid_roomname,msg.madrid_handle) as chat_id, count(msg.ROWID) as msgcount, count(case when (msg.is_madrid != 0 and msg.madrid_flags = 4097) or (msg.is_madrid == 0 and msg.flags = 0) then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg where msg.is_madrid=1 group by ifnull(msg.madrid_roomname, msg.madrid_handle)) as chat_msg_stat on ifnull(chat.room_name,chat.chat_identifier)=chat_msg_stat.chat_id order by date desc, id desc";

        // 查询指定聊天的聊天内容。
        private const string vp =
            @"select message.ROWID as id, message.subject, message.text, message.date, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,message.address as number, message.read as is_read, message.flags, message.is_madrid from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";
        private const string vq =
            @"select message.ROWID as id, message.subject, message.text, message.date, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,message.address as number, message.read as is_read, message.flags, message.is_madrid from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id  where message.is_madrid=0 and message.group_id=@chat_id";
        /// <summary>
        /// Columns for madrid messages. Unlike the non-madrid queries, this adds date_read and
        /// date_delivered, falls back to madrid_account when madrid_handle is null, and sets
        /// is_from_me to 1 exactly when madrid_handle is null.
        /// </summary>
        private const string vr =
            @"select message.ROWID as id, message.subject, message.text, message.date, message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me from message ";
        private const string vs =
            @"select message.ROWID as id, message.subject, message.text, message.date, message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me from message  where message.is_madrid=1 and ifnull(message.madrid_roomname,message.madrid_handle)=@chat_id";

        // 查询指定聊天消息的附件。
        private const string vt = @"select attachment.ROWID as id, attachment.attachment_guid as guid, attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, attachment.transfer_state from madrid_attachment as attachment";
        /// <summary>
        /// Looks up attachments by attachment_guid; the parameter is named msg_id, but aop binds
        /// one guid string from the message's attachment info to it.
        /// </summary>
        private const string vu = @"select attachment.ROWID as id, attachment.attachment_guid as guid, attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, attachment.transfer_state from madrid_attachment as attachment where attachment.attachment_guid=@msg_id";
        /// <summary>
        /// Returns only msg_pieces rows that have a content_id, ordered by it, so CB appends pieces
        /// in content_id order after the inline attachments.
        /// </summary>
        private const string vv = @"select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";

        // 查询会话成员。
        private const string vw = @"select * from group_member where group_id=@group_id and address=@address";

        #endregion

        #region 构造函数

        /// <summary>
        /// Builds the statement arrays once per process. It then registers the OTF and PTF SQLite
        /// functions while holding ZKK.I, so registration does not run concurrently with other code
        /// that locks the same object.
        /// </summary>
        static RTF()
        {
            vh = new string[]
            {
                @"delete from message where ROWID=@id",
            };

            vi = new string[]
            {
                @"delete from madrid_chat where ROWID=@id",
                @"update message set is_madrid=0 where madrid_roomname=(select chat_identifier from madrid_chat where ROWID=@id)"
            };

            vj = new string[]
            {
                @"delete from msg_group where ROWID=@id",
                @"delete from group_member where group_id=@id",
            };

            vk = new string[]
            {
                @"delete from madrid_attachment where ROWID=@id",
            };

            vl = new string[]
            {
                @"delete from msg_pieces where ROWID=@id",
            };

            vm = new string[]
            {
                @"update message set is_madrid=1 where message.ROWID in (select value from madrid_chat as chat, json_each(json_extract(chat.properties, '$.lastAddressedHandle')) where chat.guid like 'any;-;%')",
                @"create temporary table madrid_chat_temp as select ifnull(chat.room_name,chat.chat_identifier) as group_id, chat.* from madrid_chat as chat where chat.guid like 'any;-;%' and chat.room_name is null",
                @"create temporary table madrid_temp_msg as select msg.is_from_me as madrid_is_from_me, msg.date as madrid_new_date, msg.date_read as madrid_new_date_read, msg.date_delivered as madrid_new_date_delivered, msg.error as madrid_new_error, msg.error as madrid_new_text, msg.flags as madrid_new_flags, msg.version as madrid_new_version, msg.other_handle as madrid_new_chat_identifier, msg.service as madrid_new_service, msg.handle_id as madrid_new_madrid_account, msg.account_guid as madrid_new_madrid_account_guid, msg.ROWID as new_message_ID, CASE WHEN mc.style=45 THEN mc.chat_identifier WHEN mc.style=43 THEN mc.chat_identifier ELSE NULL END AS madrid_new_madrid_handle, CASE WHEN mc.style=45 THEN mc.chat_identifier WHEN mc.style=43 THEN mc.chat_identifier END AS madrid_new_madrid_roomname, mc.room_name as mc_room_name FROM message AS msg LEFT JOIN chat_message_join AS cmj ON msg.ROWID = cmj.message_id LEFT JOIN madrid_chat AS mc ON cmj.chat_id = mc.ROWID WHERE msg.ROWID NOT IN (SELECT ROWID FROM message WHERE is_madrid=1)",
                string.Empty,
                string.Empty,
                string.Empty,
            };

            // Registration happens under the shared lock so that OTF and PTF are registered before
            // any connection created afterwards can use them.
            lock (ZKK.I)
            {
                WKK.I(typeof(OTF));
                WKK.I(typeof(PTF));
            }
        }
        #endregion

        public RTF(string I, Version Z)
        {
            ve = Z;
            vf = I;
            vg = new ZKK(vf, SQLiteConnectionFlags.LogCallbackException);
        }

        /// <summary>
        /// The finalizer passes false, so LB releases nothing: vg is a managed object and is left
        /// to its own cleanup.
        /// </summary>
        ~RTF()
        {
            LB(false);
        }

        /// <summary>
        /// Disposes the connection, then suppresses the finalizer, since nothing is left for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
            LB(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the true path, used by Dispose, touches vg; the false path from the finalizer is a
        /// no-op.
        /// </summary>
        public void LB(bool I)
        {
            if (I)
            {
                if (vg != null)
                {
                    // 这里来释放托管资源
                    vg.Dispose();
                }
            }
        }

        public void JB()
        {
        }

        public void KB()
        {
        }

        #region 属性

        /// <summary>
        /// True when the database file exists at the constructor's path. This only checks the file
        /// system; it does not open or validate the database.
        /// </summary>
        public bool I
        {
            get
            {
                return File.Exists(vf);
            }
        }

        #endregion

        /// <summary>
        /// 获取所有聊天的消息列表。
        /// </summary>
        /// <returns></returns>
        public IList<ZVB> BB()
        {
            // Every message in the database is read through aoo, which runs vp with no WHERE
            // clause, so rows from all chats are returned in one list without a chat id being set
            // on them.
            List<ZVB> list = new List<ZVB>();
            IList<ETF> rList = aoo();

            foreach (var item in rList)
            {
                ZVB boj = new ZVB();
                item.I(boj);
                list.Add(boj);
            }
            return list;
        }

        /// <summary>
        /// 获取指定聊天的消息列表。
        /// </summary>
        /// <param name="I">指定的聊天。</param>
        /// <returns></returns>
        public IList<ZVB> BB(AYF I)
        {
            // A chat whose id list is present but empty gets its own TB added, so the loop below
            // queries at least that id. For example, TB 12 with an empty BT.I list queries chat
            // 12.
            if (I.BT.I != null)
            {
                if (I.BT.I.Count == 0)
                {
                    I.BT.I.Add(I.TB);
                }
            }

            List<ZVB> list = new List<ZVB>();
            IList<ETF> rList;

            // When NHB holds, the rows LB returns for NHB come first, each stamped with the chat's
            // TB in Z. The rows for every id in BT.I follow.
            if (I.NHB)
            {
                rList = LB(I.NHB);
                foreach (var item in rList)
                {
                    ZVB boj = new ZVB();
                    item.I(boj);
                    boj.Z = I.TB;
                    list.Add(boj);
                }
            }

            foreach (var i in I.BT.I)
            {
                rList = LB(i);
                foreach (var item in rList)
                {
                    ZVB boj = new ZVB();
                    item.I(boj);
                    boj.Z = I.TB;
                    list.Add(boj);
                }
            }

            // Rows from one id come back already in query order. Sorting with MB is needed only
            // when several ids were merged, for example a chat created as both a madrid_chat and a
            // msg_group row by DB.
            if (I.BT.I.Count > 1)
            {
                list.Sort(this.MB);
            }

            return list;
        }

        /// <summary>
        /// 获取指定聊天消息的附件。
        /// </summary>
        /// <param name="I">指定的聊天消息</param>
        /// <returns></returns>
        public IList<YVB> CB(XXF I, string Z, bool AB)
        {
            // NHB holds the message's attachment info bytes. HDF parses them and exposes the
            // attachment guids in I, and each guid becomes one madrid_attachment lookup through
            // aop.
            byte[] data = I.NHB;
            HDF hash = new HDF(data);
            List<CTF> rslts = new List<CTF>();

            foreach (string i in hash.I)
            {
                IList<CTF> pieces = aop(i);
                if (pieces != null)
                    rslts.AddRange(pieces);
            }

            // Interleaves the message text with the attachments found above. The msg_pieces rows
            // for the message's TB are then added after them.
            IList<YVB> list = LB(I, Z, AB, rslts);

            IList<FTF> r3;
            r3 = aoq(I.TB);
            // Finding any msg_pieces row switches the message's NP to GEI.BB before those pieces
            // are converted.
            if (r3 != null && r3.Count > 0)
            {
                I.NP = GEI.BB;
                foreach (var item in r3)
                {
                    YVB boj = new YVB();
                    item.I(I, boj, Z);
                    list.Add(boj);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取黑名单列表。
        /// </summary>
        /// <returns></returns>
        public IList<string> HB()
        {
            // Returns the addresses of every handle row with isBlocked=1. Null or empty addresses
            // are skipped.
            List<string> list = new List<string>();
            try
            {
                string cmd = @"select address from handle where isBlocked=1";
                using (SQLiteDataReader reader = vg.I(cmd, CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        if (String.IsNullOrEmpty(name)) continue;
                        list.Add(name);
                    }
                }
            }
            catch (Exception e)
            {
                VPK.I(e);
            }

            return list;
        }

        /// <summary>
        /// 获取数据库中上次处理的最大记录标示ID。
        /// </summary>
        /// <returns></returns>
        public long IB()
        {
            // Always returns 0.
            return 0;
        }

        #region Private

        /// <summary>
        /// Splits the message text MP at each U+FFFC object replacement character. Each run of
        /// plain text becomes a YVB through a new CTF built from that text, and each replacement
        /// character takes the next attachment from BB by position. For example, "hi￼there" with
        /// one attachment yields text "hi", attachment 0, text "there". Nothing is produced when MP
        /// is null or BB is empty, not even the text.
        /// </summary>
        private IList<YVB> LB(XXF I, string Z, bool AB, IList<CTF> BB)
        {
            IList<YVB> list = new List<YVB>();

            if (I.MP != null)
            {
                if (BB != null)
                {
                    if (BB.Count > 0)
                    {
                        int index = 0;
                        StringBuilder sb = new StringBuilder();
                        foreach (char ch in I.MP)
                        {
                            if (ch == '￼')
                            {
                                if (sb.Length > 0)
                                {
                                    string content = sb.ToString();
                                    YVB boj = new YVB();
                                    CTF cTF = new CTF(content);
                                    cTF.I(I, boj, Z, AB);
                                    list.Add(boj);
                                    sb = sb.Remove(0, sb.Length);
                                }

                                if (BB != null)
                                {
                                    // A replacement character beyond the number of attachments
                                    // adds no entry but still advances index. With two characters
                                    // and one attachment, only the first is filled.
                                    if ((BB.Count - 1) >= index)
                                    {
                                        CTF cTF = BB[index];
                                        YVB boj = new YVB();
                                        cTF.I(I, boj, Z, AB);
                                        list.Add(boj);
                                    }
                                }
                                ++index;
                            }
                            else
                            {
                                sb.Append(ch);
                            }
                        }

                        // Text after the last replacement character, or all of the text when it
                        // has none, is flushed here.
                        if (BB != null)
                        {
                            if (sb.Length > 0)
                            {
                                string content = sb.ToString();
                                YVB boj = new YVB();
                                CTF cTF = new CTF(content);
                                cTF.I(I, boj, Z, AB);
                                list.Add(boj);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Writes one row through YTB.I to the table named I, using the row object AB and the
        /// operation in Z's FAB. After a Create, Z.TB is set to the ROWID just inserted, so callers
        /// see the new id on the item they passed in.
        /// </summary>
        private int LB(string I, SBI Z, object AB)
        {
            int num = YTB.I(vg, I, ((FWH)Z).FAB, AB);
            if (((FWH)Z).FAB == IWH.Create)
            {
                Z.TB = NB();
            }
            return num;
        }

        /// <summary>
        /// 写入、更新或删除聊天。
        /// </summary>
        /// <param name="I"></param>
        /// <returns></returns>
        public int DB(AYF I)
        {
            // The result is the count from the last write made. When DB's Create path writes to
            // two tables, num holds the msg_group insert's result.
            int num = 0;

            // Delete returns at once. Replace and Create first call OHB, then pick the madrid_chat
            // or the msg_group write by NHB or NP.
            switch (I.FAB)
            {
                case IWH.Delete:
                    return LB(I);
                case IWH.Replace:
                    {
                        I.OHB();

                        if (I.NHB)
                        {
                            ITF iTF = new ITF(I);
                            num = LB("madrid_chat", I, iTF);
                        }
                        else
                        {
                            JTF jTF = new JTF(I);
                            num = LB("msg_group", I, jTF);
                        }
                    }
                    break;
                case IWH.Create:
                    {
                        I.OHB();

                        // GEI.CB creates only a madrid_chat row. AB or BB creates only a msg_group
                        // row. The value -1 creates both, leaving TB on the msg_group id and BT.I
                        // holding both ids. BT.I is cleared first so it ends up holding exactly
                        // the ids created here.
                        GEI gEI = I.NP;
                        int num2 = 0;
                        int num3 = 0;
                        I.BT.I.Clear();

                        // Each new id is read through NB right after its own insert, before the
                        // next insert can replace the last-inserted ROWID.
                        if (gEI == GEI.CB || gEI == (GEI)(-1))
                        {
                            ITF jTF = new ITF(I);
                            num = YTB.I(vg, "madrid_chat", I.FAB, jTF);
                            num2 = NB();
                            I.TB = num2;
                            I.BT.I.Add(num2);
                            // Messages of the chat whose NP is GEI.CB take the madrid_chat id as
                            // SP; EB later uses SP when it builds attachment paths.
                            foreach (EEI chatItem in I.HBB)
                            {
                                XXF xXF = IHG.I(chatItem);
                                if (xXF.NP == GEI.CB)
                                {
                                    xXF.SP = num2;
                                }
                            }
                        }
                        if (gEI == GEI.AB || gEI == GEI.BB || gEI == (GEI)(-1))
                        {
                            JTF jTF2 = new JTF(I);
                            num = YTB.I(vg, "msg_group", I.FAB, jTF2);
                            num3 = NB();
                            I.TB = num3;
                            I.BT.I.Add(num3);

                            // Messages with NP AB or BB take the msg_group id as SP, in the same
                            // way.
                            foreach (EEI chatItem2 in I.HBB)
                            {
                                XXF xXF = IHG.I(chatItem2);
                                if (xXF.NP == GEI.AB || xXF.NP == GEI.BB)
                                {
                                    xXF.SP = num3;
                                }
                            }

                            MTF mTF = new MTF();
                            // For each address in BQ, an existing group_member row is looked up
                            // first. A new row, with the new group id and the country from
                            // I.IGB.PS.SC.RFB, is inserted only when none is found. This keeps
                            // repeated addresses from adding duplicate member rows.
                            foreach (string text in I.BQ)
                            {
                                IList<MTF> source = LB(jTF2.ROWID, text);
                                if (source != null && source.Count > 0)
                                {
                                    mTF = source[0];
                                }
                                else
                                {
                                    mTF.ROWID = 0;
                                    mTF.group_id = num3;
                                    mTF.address = text;
                                    mTF.country = I.IGB.PS.SC.RFB;
                                    if (YTB.I(vg, "group_member", IWH.Create, mTF) > 0)
                                    {
                                        mTF.ROWID = NB();
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            return num;
        }

        /// <summary>
        /// 写入、更新或删除消息。
        /// </summary>
        /// <param name="I"></param>
        /// <returns></returns>
        public int EB(XXF I)
        {
            // Deletes use vh. Replace and Create both write an NTF row to the message table, and
            // Create also gets the new ROWID into I.TB through LB.
            int num = 0;

            switch (I.FAB)
            {
                case IWH.Delete:
                    return LB(I);
                case IWH.Replace:
                    {
                        NTF nTF = new NTF(I);
                        num = LB("message", I, nTF);
                    }
                    break;
                case IWH.Create:
                    {
                        NTF nTF2 = new NTF(I);
                        num = LB("message", I, nTF2);
                        // Attachment paths are built only for messages whose NP is not GEI.CB, and
                        // only after the insert, because they embed the message's new TB.
                        if (I.NP != GEI.CB)
                        {
                            foreach (HEI item in I.FBB)
                            {
                                YXF attachment = HHG.I(item);
                                // The format is SP masked to its low byte as two hex digits, then
                                // "3D", then TB's low four bits as one hex digit, then
                                // "HistoryMsg", TB in decimal and attachment.NHB. For example, SP
                                // 26 and TB 45 give "1A3DDHistoryMsg45" followed by NHB.
                                attachment.LB = RPK.AB("<placeholder>", string.Format(NumberFormatInfo.InvariantInfo, "{0:X2}3D{1:X1}HistoryMsg{2}{3}", new object[]
                                                                                           {
                                                                                               (I.SP & 0xff),
                                                                                               (I.TB & 0xf),
                                                                                               I.TB,
                                                                                               attachment.NHB,
                                                                                               attachment.MB
                                                                                           }
                                                                                          ));
                                // BT.BB is built with the same format and the same first four
                                // values as LB, so it gets the same text.
                                attachment.BT.BB = RPK.AB("<placeholder>", string.Format(NumberFormatInfo.InvariantInfo, "{0:X2}3D{1:X1}HistoryMsg{2}{3}", new object[]
                                                                                               {
                                                                                                   (I.SP & 0xff),
                                                                                                   (I.TB & 0xf),
                                                                                                   I.TB,
                                                                                                   attachment.NHB
                                                                                               }
                                                                                              ));
                            }
                        }
                    }
                    break;
            }

            return num;
        }

        /// <summary>
        /// 写入、更新或删除附件。
        /// </summary>
        /// <param name="I"></param>
        /// <returns></returns>
        public int FB(YXF I)
        {
            // The table is chosen by the owning message's NP: GEI.CB messages use
            // madrid_attachment with a KTF row, and all others use msg_pieces with an LTF row.
            int num = 0;

            switch (I.FAB)
            {
                case IWH.Delete:
                    return LB(I);
                case IWH.Replace:
                    {
                        if (I.NHB.NP == GEI.CB)
                        {
                            KTF iTF = new KTF(I);
                            num = LB("madrid_attachment", I, iTF);
                        }
                        else
                        {
                            LTF lTF2 = new LTF(I);
                            num = LB("msg_pieces", I, lTF2);
                        }
                    }
                    break;
                case IWH.Create:
                    {
                        if (I.NHB.NP == GEI.CB)
                        {
                            // A location attachment on a GEI.CB message writes nothing but still
                            // reports 1, so callers count it as written.
                            if (I.PB != MediaType.Location)
                            {
                                KTF iTF = new KTF(I);
                                num = LB("madrid_attachment", I, iTF);
                            }
                            else
                            {
                                num = 1;
                            }
                        }
                        else
                        {
                            // For a non-location attachment, a copy row built by LTF(LTF) is
                            // inserted first, then the main row. Only the second insert's count is
                            // returned, and through LB the item's TB ends on the main row's ROWID.
                            // A location attachment inserts only the main row.
                            LTF lTF = new LTF(I);
                            if (I.PB != MediaType.Location)
                            {
                                LTF lTF2 = new LTF(lTF);
                                num = LB("msg_pieces", I, lTF2);
                            }
                            num = LB("msg_pieces", I, lTF);
                        }
                    }
                    break;
            }

            return num;
        }

        /// <summary>
        /// Runs the vm statements in a single call together with GHG.I. The first marks as madrid
        /// the messages whose ROWID is listed under lastAddressedHandle in the properties of chats
        /// whose guid starts with "any;-;". The next two build the temporary tables
        /// madrid_chat_temp and madrid_temp_msg.
        /// </summary>
        public int GB()
        {
            return vg.I(vm, GHG.I);
        }

        /// <summary>
        /// 删除SMS。
        /// </summary>
        /// <param name="I"></param>
        /// <returns></returns>
        private int LB(AYF I)
        {
            // Binds the chat's TB to @id in whichever statement list applies: vi for a madrid chat
            // (NHB true), vj for a msg_group chat.
            if (I.NHB)
            {
                return vg.I(vi, new SQLiteParameter[]
                            {
                                new SQLiteParameter("id", I.TB)
                            });
            }
            return vg.I(vj, new SQLiteParameter[]
                        {
                            new SQLiteParameter("id", I.TB)
                        });
        }

        /// <summary>
        /// 删除消息。
        /// </summary>
        /// <param name="I"></param>
        /// <returns></returns>
        private int LB(XXF I)
        {
            return vg.I(vh, new SQLiteParameter[]
                        {
                            new SQLiteParameter("id", I.TB)
                        });
        }

        /// <summary>
        /// Uses the owning message's NP, the same test as FB, so an attachment is deleted from the
        /// table it was written to.
        /// </summary>
        private int LB(YXF I)
        {
            if (I.NHB.NP == GEI.CB)
            {
                return vg.I(vk, new SQLiteParameter[]
                            {
                                new SQLiteParameter("id", I.TB)
                            });
            }
            return vg.I(vl, new SQLiteParameter[]
                        {
                            new SQLiteParameter("id", I.TB)
                        });
        }

        /// <summary>
        /// Callers use this right after an insert as the new row's ROWID. The value from vg.I() is
        /// narrowed to int.
        /// </summary>
        private int NB()
        {
            return (int)vg.I();
        }

        /// <summary>
        /// 获取消息总数。
        /// </summary>
        /// <returns></returns>
        public int Z()
        {
            // count(*) comes back as an object and Convert.ToInt32 turns it into int; a count
            // above int.MaxValue would throw OverflowException.
            return Convert.ToInt32(vg.I(vn));
        }

        /// <summary>
        /// Rows from group_member matching both the group id and the address; DB uses an empty
        /// result to decide whether to insert a member.
        /// </summary>
        private IList<MTF> LB(int I, string Z)
        {
            return vg.I<MTF>(vw, new SQLiteParameter[]
                             {
                                 new SQLiteParameter("group_id", I),
                                 new SQLiteParameter("address", Z)
                             });
        }

        /// <summary>
        /// The combined chat list from vo: msg_group chats first and madrid_chat chats second in
        /// the union, sorted by newest message date and then id, descending.
        /// </summary>
        private IList<DTF> LB()
        {
            return vg.I<DTF>(vo);
        }

        /// <summary>
        /// Messages of one madrid chat, keyed by room name or handle as a string.
        /// </summary>
        private IList<ETF> LB(string I)
        {
            return vg.I<ETF>(vs, new SQLiteParameter[]
                             {
                                 new SQLiteParameter("chat_id", I)
                             });
        }

        private IList<ETF> aoo()
        {
            return vg.I<ETF>(vp);
        }

        /// <summary>
        /// Messages of one msg_group chat, keyed by its integer ROWID.
        /// </summary>
        private IList<ETF> LB(int I)
        {
            return vg.I<ETF>(vq, new SQLiteParameter[]
                             {
                                 new SQLiteParameter("chat_id", I)
                             });
        }

        /// <summary>
        /// Attachments whose guid equals I; CB calls it once per guid taken from the message's
        /// attachment info.
        /// </summary>
        private IList<CTF> aop(string I)
        {
            return vg.I<CTF>(vu, new SQLiteParameter[]
                             {
                                 new SQLiteParameter("msg_id", I)
                             });
        }

        /// <summary>
        /// The msg_pieces rows of the message with ROWID I; only rows that have a content_id are
        /// returned.
        /// </summary>
        private IList<FTF> aoq(int I)
        {
            return vg.I<FTF>(vv, new SQLiteParameter[]
                             {
                                 new SQLiteParameter("msg_id", I)
                             });
        }

        #endregion

        #region 嵌套类

        internal partial class DTF
        {
            /// <summary>
            /// Row shape for the chat list query vo; the fields carry the same names as its column
            /// aliases.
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

        internal partial class ETF
        {
            /// <summary>
            /// Row shape shared by the message queries vp, vq, vr and vs. date_read and
            /// date_delivered appear only in vr and vs.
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

        internal partial class FTF
        {
            /// <summary>
            /// Row shape for the select * in vv over msg_pieces.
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

        public enum GTF
        {
            /// <summary>
            /// Flag values with the names used in this class; the numbers are kept exactly as
            /// defined.
            /// </summary>
            I = 0x0,
            Z = 0x3001,
            AB = 0x13001,
            BB = 0x1001,
            CB = 0x11001,
            DB = 0x9005,
            EB = 0xb005,
            FB = 0x8005,
            GB = 0xb00d,
            HB = 0x19005,
            IB = 0x5,
            JB = 0x10005
        }

        public enum HTF
        {
            I = 0x0,
            Z = 0x0,
            AB = 0x2,
            BB = 0x3,
            CB = 0x5,
            DB = 0x21,
            EB = 0x23,
            FB = 0x4003,
        }

        /// <summary>
        /// 普通聊天数据库
        /// </summary>
        [XmlRoot("msg_group")]
        internal partial class JTF
        {
            /// <summary>
            /// msg_group row written by DB and by EB's sibling paths. hash is a column value that
            /// the private helpers below can compute.
            /// </summary>
            public int ROWID;
            public int type;
            public int newest_message;
            public int unread_count;
            public int hash;

            /// <summary>
            /// Builds the hash input from each string's last four characters, or the whole string
            /// when it has four or fewer. For example, "abcdef" and "xy" become "cdefxy". The UTF-8
            /// bytes are then hashed, and a null or empty array gives 0.
            /// </summary>
            private int I(string[] I)
            {
                if (I != null && I.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (string i in I)
                    {
                        if (i.Length > 4)
                        {
                            sb.Append(i.Substring(i.Length - 4));
                        }
                        else
                        {
                            sb.Append(i);
                        }
                    }

                    return this.I(Encoding.UTF8.GetBytes(sb.ToString()));
                }

                return 0;
            }

            /// <summary>
            /// Starts from the fixed offset value and, for each byte, XORs the byte in and
            /// multiplies by the prime. The long arithmetic wraps on overflow, and the final cast
            /// keeps the low 32 bits; these depend only on the low 32 bits at each step, so the
            /// result matches 32-bit arithmetic. Null or empty input gives 0.
            /// </summary>
            private int I(byte[] I)
            {
                if (I != null)
                {
                    if (I.Length > 0)
                    {
                        long prime = 0x1000193;
                        long num = -2128831035;
                        for (int i = 0; i < I.Length; i++)
                        {
                            long num2 = prime * (num ^ I[i]);
                            num = num2;
                        }
                        return (int)num;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// msg_pieces
        /// </summary>
        [XmlRoot("msg_pieces")]
        internal class LTF
        {
            /// <summary>
            /// msg_pieces row. ROWID, message_id, part_id and content_id come from the attachment
            /// and its message in the YXF constructor.
            /// </summary>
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

            /// <summary>
            /// Builds the extra row FB inserts before a non-location piece. It keeps message_id and
            /// part_id, puts the source's part_id into preview_part, and sets content_type to empty
            /// and version to 1. Data, flags and content_id are left unset.
            /// </summary>
            public LTF(LTF I)
            {
                message_id = I.message_id;
                part_id = I.part_id;
                preview_part = I.part_id;
                content_type = string.Empty;
                version = 1;
            }

            /// <summary>
            /// message_id is the owning message's TB, so the message must already have been
            /// inserted.
            /// </summary>
            public LTF(YXF I)
            {
                YVB vvb = I.BT;

                ROWID = vvb.I;

                message_id = I.NHB.TB;
                content_loc = vvb.Z;
                content_type = I.NB;

                // A part number of zero or more sets part_id and a one-based content_id, so part 0
                // gets content_id "1". A negative value leaves both unset, and such rows are then
                // left out by vv's content_id filter.
                int partID = I.NHB;
                if (partID >= 0)
                {
                    part_id = partID;
                    content_id = (partID + 1).ToString();
                }

                // A piece with no content type, or a location, is stored with flags 4 and, when CB
                // is non-empty, CB's UTF-8 bytes as data.
                if (string.IsNullOrEmpty(I.NB) || I.PB == MediaType.Location)
                {
                    flags = 0x4;
                    if (!string.IsNullOrEmpty(vvb.CB))
                    {
                        data = Encoding.UTF8.GetBytes(vvb.CB);
                    }
                }
                version = 1;
                preview_part = -1;
            }
        }

        [XmlRoot("group_member")]
        internal class MTF
        {
            /// <summary>
            /// group_member row. DB reads existing rows into it and inserts a new one when an
            /// address is not yet a member.
            /// </summary>
            public int ROWID;
            public int group_id;
            public string address;
            public string country;
        }

        /// <summary>
        /// read
        /// </summary>
        [SQLiteFunction(Arguments = 1, Name = "read", FuncType = FunctionType.Scalar)]
        class OTF : SQLiteFunction
        {
            public OTF() : base()
            {
            }

            /// <summary>
            /// SQLite scalar function "read": returns its argument converted to int, or 33 when
            /// called without one.
            /// </summary>
            public override object Invoke(object[] args)
            {
                if (args.Length < 1) return 33;
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// delete_attachment_path
        /// </summary>
        [SQLiteFunction(Arguments = 1, Name = "delete_attachment_path", FuncType = FunctionType.Scalar)]
        class PTF : SQLiteFunction
        {
            public PTF() : base()
            {
            }

            /// <summary>
            /// SQLite scalar function "delete_attachment_path": returns its argument as a string,
            /// or an empty string when called without one.
            /// </summary>
            public override object Invoke(object[] args)
            {
                if (args.Length < 1) return string.Empty;
                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// before_delete_attachment_path
        /// </summary>
        [SQLiteFunction(Arguments = 2, Name = "before_delete_attachment_path", FuncType = FunctionType.Scalar)]
        class QTF : SQLiteFunction
        {
            public QTF() : base()
            {
            }

            /// <summary>
            /// Returns true only when there are two arguments, the first converts to an int above
            /// zero, and the second's text is non-empty. Any conversion failure, including a null
            /// second argument, gives false. For example, (3, "a") gives true and (0, "a") gives
            /// false.
            /// </summary>
            public override object Invoke(object[] args)
            {
                bool flag = true;
                if (args.Length < 2) return (false);

                try
                {
                    int flags = Convert.ToInt32(args[0]);
                    if (String.IsNullOrEmpty(args[1].ToString()) || flags <= 0)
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
        /// madrid_chat
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal partial class ITF
        {
            /// <summary>
            /// madrid_chat row; DB builds it from the chat for Replace and Create when the chat is
            /// a madrid chat.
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

        /// <summary>
        /// attachment
        /// </summary>
        [XmlRoot("madrid_attachment")]
        internal partial class KTF
        {
            /// <summary>
            /// madrid_attachment row; FB builds it for attachments of GEI.CB messages, except
            /// locations on Create.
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

        [XmlRoot("madrid_chat")]
        internal partial class NTF
        {
            /// <summary>
            /// Row written to the message table by EB, holding both the plain SMS columns and the
            /// madrid_ columns, with is_madrid telling which set applies.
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

        #endregion
    }
}
