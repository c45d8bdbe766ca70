/*
 * Maps SMS attachment and preview files between device paths and folders of a local backup, and
 * reads and writes an SQLite SMS database that uses the msg_group, message, msg_pieces and
 * group_member tables. ANV picks a store class from the device's major version and builds every
 * file name and relative path. In those names, a message's group number picks a subfolder and its
 * row id names the file. WIV is the store used below major version 5. Its BL and VL insert methods
 * first insert a row, then read the new row id, then use that id to build the matching attachment
 * and part paths. Reads are fixed SQL queries whose result rows fill small classes with fields
 * named after the selected columns.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Xml.Serialization;

using WsMultimedia = ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Stateless helpers: the store factory, path builders for attachments and previews, and the
    /// conversion from device paths to "/../" paths.
    /// </summary>
    internal static class ANV
    {
        /// <summary>
        /// Absolute device locations first. From QL on, the same places are written with the "/../"
        /// prefix, which I(string) puts in place of "/var/mobile/".
        /// </summary>
        public const string pj = "/var/mobile/";
        public const string pk = "/var/mobile/Library/";
        public const string DL = "/var/mobile/Library/SMS/";
        public const string LL = "/var/mobile/Library/SMS/Attachments/";
        public const string WL = "/var/mobile/Library/SMS/Parts/";
        public const string QL = "/../";
        public const string BL = "/../Library/SMS/sms.db";
        public const string VL = "/../Library/SMS/sms.db-shm";
        public const string OL = "/../Library/SMS/sms.db-wal";
        public const string PL = "/../Library/SMS/EmergencyAlerts/PriorAlerts.plist";
        private const string SmsDatabaseName = "sms.db";
        private const string PreviewLeftSuffix = "-preview-left.jpg";
        private const string PreviewRightSuffix = "-preview-right.jpg";
        private const string PreviewV2LeftSuffix = "-preview_v2-l@2x~iphone.png";
        private const string PreviewV2RightSuffix = "-preview_v2-r@2x~iphone.png";
        private const string JpgExtension = "jpg";
        private const string PngExtension = "png";

        #region 常量

        /// <summary>
        /// U+FFFC, the Unicode object replacement character.
        /// </summary>
        public const char pl = '￼';

        #endregion

        /// <summary>
        /// Same as the three-argument overload with DL passed as true.
        /// </summary>
        public static CSV I(JVL I, string Z)
        {
            return ANV.I(I, Z, true);
        }

        /// <summary>
        /// Picks the store class by the major number of I.I.I. For example, 7.1 gives LNV (the only
        /// class that receives DL), 5.0 gives JXV, and 4.2 or anything lower gives WIV. Every
        /// branch receives the same version and database path Z.
        /// </summary>
        public static CSV I(JVL I, string Z, bool DL)
        {
            CSV csv;
            Version version = I.I.I;
            if (version.Major >= 6)
            {
                csv = new LNV(version, Z, DL);
            }
            else
            {
                if (version.Major == 5)
                {
                    csv = new JXV(version, Z);
                }
                else
                {
                    csv = new WIV(version, Z);
                }
            }
            return csv;
        }

        /// <summary>
        /// Builds three nested locations, each from the one before it with KEN.I. DL comes from
        /// BIV.I, I.I and Z, LL adds "Attachments", and WL adds "Parts/" to LL.
        /// </summary>
        public static void I(JVL I, string Z, out string DL, out string LL, out string WL)
        {
            DL = KEN.I(BIV.I, I.I, Z);

            LL = KEN.I(DL, "Attachments");

            WL = KEN.I(LL, "Parts/");
        }

        /// <summary>
        /// Reserves a local file path for attachment DL of message Z and creates the folder if
        /// needed. It returns the full file path, puts the full preview path in QL, and puts the
        /// "Attachments/"-relative file and preview names in LL and WL.
        /// </summary>
        public static string I(JVL I, HMV Z, string DL, out string LL, out string WL, out string QL)
        {
            string path = KEN.Z(BIV.I, I.I, "Documents", "Attachments", DAV.I(103100));

            path = KEN.I(path, Z.JU);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string fileName = Path.GetFileNameWithoutExtension(DL);

            string extension = Path.GetExtension(DL).TrimStart(new char[] { '.' });

            string newFileName = DL;

            // The name is cut to 20 characters and the extension to 10. A 25-character name keeps
            // its first 20 characters.
            if (fileName.Length > 20)
            {
                fileName = fileName.Substring(0, 20);
            }

            if (extension.Length > 10)
            {
                extension = extension.Substring(0, 10);
            }

            newFileName = VAV.I(fileName, ".", extension);

            string _fileName = Path.Combine(path, newFileName);

            int i = 0;

            // Each clash appends "[i]" to the name already built, so the suffixes stack. If
            // "photo.jpg" exists, the next try is "photo[1]". If that also exists, the try after
            // it is "photo[1][2]". The loop ends at the first name that is free.
            while (File.Exists(_fileName))
            {
                ++i;

                fileName = string.Format(NumberFormatInfo.InvariantInfo, "{0}[{1}]", fileName, i);

                newFileName = VAV.I(fileName, ".", extension);

                _fileName = Path.Combine(path, newFileName);
            }

            string source;

            // The preview name is built from the final, de-duplicated name, so the preview matches
            // the reserved file. Incoming messages get the right-hand preview suffix and all
            // others get the left-hand one.
            if (Z.QJ == VTP.Incoming)
            {
                source = fileName + "-preview-right.jpg";
            }
            else
            {
                source = fileName + "-preview-left.jpg";
            }

            QL = KEN.I(path, source);

            // WL and LL use the same "Attachments/<Z.JU>/" prefix as the folder on disk, so the
            // relative and full paths point to the same place.
            WL = NKN.Z(NKN.Z("Attachments/", Z.JU), source);

            LL = NKN.Z(NKN.Z("Attachments/", Z.JU), newFileName);

            return _fileName;
        }

        /// <summary>
        /// Reserves a local path for attachment DL of message Z. The file is named from the
        /// message's group number and DL.JU. The method also sets DL.AL and DL.HL, and returns the
        /// sibling folder path in BL and the "Attachments/"-relative forms in QL and WL.
        /// </summary>
        public static string I(JVL I, HMV Z, ZMV DL, string LL, out string WL, out string QL, out string BL)
        {
            int group = Z.NL;

            int msgId = DL.JU;

            string path = KEN.Z(BIV.I, I.I, "Documents", "Attachments", DAV.I(103306));

            // There are two folder levels, both written in decimal. For example, with VJ 300 and
            // group 37 the levels are "44" (300 & 0xFF) and "5" (37 & 0xF). The file is then
            // "37.<msgId>.jpg" and the sibling folder is "37.<msgId>".
            path = KEN.I(path, string.Format(NumberFormatInfo.InvariantInfo, "{0}", Z.VJ & 0xFF));

            string subPath = string.Format(NumberFormatInfo.InvariantInfo, "{0}", (group & 0xF));

            path = KEN.I(path, subPath);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string extension = Path.GetExtension(LL).TrimStart(new char[] { '.' });

            // LL is a by-value parameter, so this new name only feeds newFileName and WL. The
            // caller's string is not changed.
            LL = string.Format(NumberFormatInfo.InvariantInfo, "{0}.{1}.{2}", group, msgId, extension);

            // DL.AL gets a random number from 0 to 9998 plus the extension, seeded from a new
            // GUID's hash code, e.g. "4821.jpg".
            DL.AL = string.Format(NumberFormatInfo.InvariantInfo, "{0}.{1}", new Random(Guid.NewGuid().GetHashCode()).Next(9999), extension);

            DL.HL = extension;

            string _subDirectory = string.Format(NumberFormatInfo.InvariantInfo, "{0}.{1}", group, msgId);

            string newFileName = KEN.I(path, LL);

            BL = KEN.I(path, _subDirectory);

            QL = NKN.Z("Attachments/", _subDirectory);

            WL = NKN.Z("Attachments/", LL);

            return newFileName;
        }

        public static bool I(HMV I, string Z, string DL, int LL, int WL, out string QL, out string BL, ref string VL, out bool OL)
        {
            QL = string.Empty;

            BL = string.Empty;

            OL = false;

            int group = I.NL;

            string localDir = Z;

            string sourceSubDir = string.Format(NumberFormatInfo.InvariantInfo, @"{0}.{1}", (I.VJ & 0xFF), (group & 0xF));

            DirectoryInfo info = new DirectoryInfo(Path.Combine(localDir, sourceSubDir));

            if (info.Exists)
            {
                string path =string.Format(NumberFormatInfo.InvariantInfo, "{0}.{1}.{2}", group, WL, VL);

                string path2 = string.Format(NumberFormatInfo.InvariantInfo, "{0}.{1}", group, WL);

                QL = KEN.I(info.FullName, path);

                BL = KEN.I(info.FullName, path2);

                OL = I.QJ == VTP.Incoming;

                return true;
            }

            // When the folder is missing, all outputs are reset and the result is false.
            QL = string.Empty;

            BL = string.Empty;

            OL = false;

            return false;
        }

        /// <summary>
        /// The prefix is matched without regard to case. "/var/mobile/Library/SMS/sms.db" becomes
        /// "/../" joined by NKN.Z with "Library/SMS/sms.db". Any other path is returned unchanged.
        /// </summary>
        public static string I(string I)
        {
            if (I.StartsWith("/var/mobile/", StringComparison.InvariantCultureIgnoreCase))
            {
                return NKN.Z("/../", I.Substring("/var/mobile/".Length));
            }
            return I;
        }

        /// <summary>
        /// Resolves an attachment reference Z that starts with "$DT_ATTACH_DIR/" into the
        /// attachment path WL and the preview path QL under root I. BL always receives the
        /// extension, even when the prefix is missing and the result is false.
        /// </summary>
        public static bool I(string I, string Z, bool DL, bool LL, out string WL, out string QL, out string BL, out bool VL)
        {
            VL = false;

            string _source = KEN.Z(Z, ' ');

            string text = NKN.QL(_source);

            // BL is whatever NKN.QL returns, with leading dots removed, so ".jpeg" and "jpeg" both
            // give "jpeg".
            BL = text.TrimStart(new char[] { '.' });

            if (Z.StartsWith("$DT_ATTACH_DIR/"))
            {
                // Drops the prefix and swaps '/' for the platform's directory separator. The
                // result is used to build the folder part of both paths.
                string text2 = Z.Substring("$DT_ATTACH_DIR/".Length).Replace('/', Path.DirectorySeparatorChar);

                string source = KEN.Z(text2, ' ');

                text2 = NKN.DL(source);

                string text3, text4;

                // With DL set, the file name is built from VIV.adi of the full reference plus the
                // extension. Otherwise it is built from the stripped source alone.
                if (DL)
                {
                    text3 = VIV.adi(Z);

                    text4 = NKN.I(text3, BL);
                }
                else
                {
                    text4 = NKN.I(source);
                }

                WL = KEN.I(I, text2, text4);

                string path;

                if (LL)
                {
                    path = "-preview-right.jpg";
                }
                else
                {
                    path = "-preview-left.jpg";
                }

                // Cuts the extension and its dot off the end. "a/b/IMG.jpeg" with BL "jpeg" loses
                // its last five characters and becomes "a/b/IMG", and then the preview suffix is
                // added.
                string source3 = BTV.I(_source.Remove(_source.Length - BL.Length - 1), path);

                QL = KEN.I(I, text2, Path.ChangeExtension(VIV.adi(source3), ".jpg"));

                // If no .jpg preview exists, a .png name with the "P" or "Q" suffix is built
                // instead. VL reports this fallback only on the LL (right-hand) side.
                if (!File.Exists(QL))
                {
                    if (LL)
                    {
                        VL = true;

                        path = "P";
                    }
                    else
                    {
                        path = "Q";
                    }

                    source3 = BTV.I(_source.Remove(_source.Length - BL.Length - 1), path);

                    QL = KEN.I(I, text2, Path.ChangeExtension(VIV.adi(source3), ".png"));
                }
                // The result is true whenever the prefix matched, whether or not either preview
                // file exists.
                return true;
            }
            WL = string.Empty;

            QL = string.Empty;

            return false;
        }

        #region 附件

        /// <summary>
        /// Writes a length of variable size. Values up to 127 take one byte. Values from 128 to
        /// 32767 take marker 129 and two bytes, low byte first. Larger values take marker 130 and
        /// four bytes. For example, 300 (0x12C) is written as 129, 44, 1.
        /// </summary>
        private static void WriteLength(List<byte> buffer, int value)
        {
            if (value > 32767)
            {
                buffer.Add(130);
                buffer.Add((byte)value);
                buffer.Add((byte)(value >> 8));
                buffer.Add((byte)(value >> 0x10));
                buffer.Add((byte)(value >> 0x18));
            }
            else if (value > 127)
            {
                buffer.Add(129);
                buffer.Add((byte)value);
                buffer.Add((byte)(value >> 8));
            }
            else
            {
                buffer.Add((byte)value);
            }
        }

        #endregion

    }
    internal sealed partial class WIV : CSV, IDisposable
    {
        /// <summary>
        /// Set once by the constructor. Every query and write in WIV goes through the EKQ instance
        /// in database.
        /// </summary>
        private Version version;
        private String databasePath;
        private EKQ database;
        /// <summary>
        /// These arrays are filled by the static constructor and each one is run as a single batch.
        /// DeleteChatStatements removes a group's messages before the group row.
        /// </summary>
        private static readonly string[] DeleteChatStatements;
        private static readonly string[] DeleteMessageStatements;
        private static readonly string[] DeleteAttachmentStatements;
        private static readonly string[] ClearAllStatements;

        private const string CountMessagesSql = "select count(*) from message";

        /// <summary>
        /// The inner group-by has a single max() aggregate, so in SQLite the bare text, subject and
        /// date columns come from each group's message with the highest ROWID. Addresses are joined
        /// with ';'.
        /// </summary>
        private const string ChatListSql = @"select chat.ROWID as id, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, handle.address as number from msg_group as chat left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, count(case when msg.read == 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id order by date desc, id desc";

        private const string MessageListSql = @"select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";

        private const string ChatMessagesSql = @"select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id  where message.group_id=@chat_id";

        private const string MessagePiecesSql = "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";

        private const string GroupMemberSql = "select * from group_member where group_id=@group_id and address=@address";

        /// <summary>
        /// Fills the statement arrays and passes the UNV and DIV SQL function classes to ZKQ.I.
        /// </summary>
        static WIV()
        {
            string[] text = new string[2] 
            {
            @"delete from message where group_id=@chat_id;",
            "delete from msg_group where ROWID=@chat_id;"
            };
            DeleteChatStatements = text;
            text = new string[2]
            {
            "delete from msg_pieces where message_id=@message_id",
            "delete from message where ROWID=@message_id"
            };
            DeleteMessageStatements = text;
            text = new string[1]
            {
            "delete from msg_pieces where ROWID=@attachment_id"
            };
            DeleteAttachmentStatements = text;
            text = new string[4]
            {
            "delete from madrid_attachment",
                "delete from msg_pieces",
                "delete from msg_group",
                "delete from message"
            };
            ClearAllStatements = text;
            ZKQ.I(typeof(UNV));
            ZKQ.I(typeof(DIV));
        }

        public WIV(Version I, string Z)
        {
            version = I;
            databasePath = Z;
            database = new EKQ(databasePath);
        }

        /// <summary>
        /// The finalizer passes false, and IL then disposes nothing. Only Dispose releases the
        /// database.
        /// </summary>
        ~WIV()
        {
            IL(false);
        }
        public void Dispose()
        {
            IL(true);
            GC.SuppressFinalize(this);
        }

        public void IL(bool I)
        {
            if (I && database != null)
            {
                database.Dispose();
            }
        }

        public void XL()
        {
        }

        public void NL()
        {
        }

        /// <summary>
        /// True when the database file exists at the path given to the constructor.
        /// </summary>
        public bool I
        {
            get
            {
                return File.Exists(databasePath);
            }
        }

        /// <summary>
        /// Reads every message row and converts each one to an XLV with HNV.I.
        /// </summary>
        public IList<XLV> LL()
        {
            List<XLV> list = new List<XLV>();
            IList<HNV> list2 = GetAllMessages();
            foreach (HNV current in list2)
            {
                XLV xLV = new XLV();
                current.I(xLV);
                list.Add(xLV);
            }
            return list;
        }

        /// <summary>
        /// Collects the messages of every group id in I.QT.I. An empty list is first filled with
        /// the chat's own id NL, so at least that group is read.
        /// </summary>
        public IList<XLV> LL(YMV I)
        {
            if (I.QT.I != null && I.QT.I.Count == 0)
            {
                I.QT.I.Add(I.NL);
            }
            List<XLV> list = new List<XLV>();
            foreach (int current in I.QT.I)
            {
                IList<HNV> list2 = GetChatMessages(current);
                foreach (HNV current2 in list2)
                {
                    XLV xLV = new XLV();
                    current2.I(xLV);
                    // Every message is tagged with this chat's id, even one read from another
                    // group in the list.
                    xLV.Z = I.NL;
                    list.Add(xLV);
                }
            }
            return list;
        }

        public IList<SLV> WL(HMV I, string Z, bool DL)
        {
            List<SLV> list = new List<SLV>();
            IList<ZNV> list2 = GetMessagePieces(I.NL);
            if (list2 != null && list2.Count > 0)
            {
                // Changes the message passed in: any message with pieces is marked Multipart. A
                // message with no pieces keeps its type and gets an empty list.
                I.LJ = LTP.Multipart;
                foreach (ZNV current in list2)
                {
                    SLV current2 = new SLV();
                    current.I(I, current2, Z);
                    list.Add(current2);
                }
            }
            return list;
        }

        /// <summary>
        /// This store lists no paths and reports a size of zero.
        /// </summary>
        public IList<string> PL()
        {
            return null;
        }

        public long SL()
        {
            return 0L;
        }

        /// <summary>
        /// Runs statement in the mode record.WY. After an insert, it copies the new row id into
        /// record.NL. The id must be read straight away, before any other insert on the same
        /// connection replaces it.
        /// </summary>
        private int SaveRecord(string statement, FSV record, object row)
        {
            int num = database.I(statement, record.WY, row);
            if (record.WY == RKQ.Insert)
            {
                record.NL = GetLastInsertRowId();
            }
            return num;
        }

        public int QL(YMV I)
        {
            int num = 0;
            switch (I.WY)
            {
                case RKQ.Delete:
                    return DeleteChat(I);
                case RKQ.Update:
                    // An update also goes through the "insert into msg_group" statement. The mode
                    // in I.WY tells database.I what to do with it.
                    I.AU();
                    {
                        WIV.YNV group = new WIV.YNV(I);
                        num = SaveRecord("insert into msg_group", I, group);
                    }
                    break;
                case RKQ.Insert:
                    // The insert resets the group id list, so after the insert it holds only the
                    // new row id.
                    I.AU();
                    {
                        int num2 = 0;
                        I.QT.I.Clear();
                        WIV.YNV source = new WIV.YNV(I);
                        num = database.I("insert into msg_group", I.WY, source);
                        num2 = GetLastInsertRowId();
                        I.NL = num2;
                        I.QT.I.Add(num2);
                        // Every item in I.IG is cast to HMV and given the new group id in VJ.
                        foreach (DTP current in I.IG)
                        {
                            HMV hMV = (HMV)current;
                            hMV.VJ = num2;
                        }
                        // One FNV object is reused for every address. A lookup that finds an
                        // existing row replaces it with that row.
                        WIV.FNV member = new WIV.FNV();
                        string[] mJ = I.MJ;
                        for (int i = 0; i < mJ.Length; i++)
                        {
                            string text = mJ[i];
                            IList<WIV.FNV> list = GetGroupMembers(source.ROWID, text);
                            if (list == null || list.Count <= 0)
                            {
                                // ROWID goes back to 0 before each insert. On success it takes the
                                // id of the new row.
                                member.ROWID = 0;
                                member.group_id = num2;
                                member.address = text;
                                member.country = I.JU.JU.AW.EC;
                                if (database.I("insert into group_member", RKQ.Insert, member) > 0)
                                {
                                    member.ROWID = GetLastInsertRowId();
                                }
                            }
                            else
                            {
                                member = list[0];
                            }
                        }
                    }
                    break;
            }
            return num;
        }

        /// <summary>
        /// Writes message I. After an insert, it builds the attachment and part paths of each ZMV
        /// in I.XG from the new row id.
        /// </summary>
        public int BL(HMV I)
        {
            int num = 0;
            switch (I.WY)
            {
                case RKQ.Delete:
                    return DeleteMessage(I);
                case RKQ.Update:
                {
                    CNV message = new CNV(I);
                    num = SaveRecord("insert into message", I, message);
                    break;
                }
                case RKQ.Insert:
                {
                    CNV message = new CNV(I);
                    num = SaveRecord("insert into message", I, message);
                    foreach (WTP current in I.XG)
                    {
                        ZMV zMV = (ZMV)current;
                        // This runs after SaveRecord, so I.NL is already the new row id. For
                        // example, VJ 300, NL 37, JU 1 and HL "jpg" give
                        // "Attachments/2C/0005/37.1/jpg": 300 & 255 written as two hex digits, 37
                        // & 15 written as four.
                        zMV.TL = KEN.DL("Library/SMS/", string.Format(NumberFormatInfo.InvariantInfo, "Attachments/{0:X2}/{1:X4}/{2}.{3}/{4}", new object[]
                        {
                            I.VJ & 255,
                            I.NL & 15,
                            I.NL,
                            zMV.JU,
                            zMV.HL
                        }));
                        SLV qT = zMV.QT;
                        // Part path built the same way without the final HL level, e.g.
                        // "Parts/2C/0005/37.1".
                        qT.LL = KEN.DL("Library/SMS/", string.Format(NumberFormatInfo.InvariantInfo, "Parts/{0:X2}/{1:X4}/{2}.{3}", new object[]
                        {
                            I.VJ & 255,
                            I.NL & 15,
                            I.NL,
                            zMV.JU
                        }));
                    }
                    break;
                }
            }
            return num;
        }

        public int VL(ZMV I)
        {
            int num = 0;
            switch (I.WY)
            {
                case RKQ.Delete:
                    return DeleteAttachment(I);
                case RKQ.Update:
                {
                    WIV.KNV _KNV = new WIV.KNV(I);
                    num = SaveRecord("insert into msg_pieces", I, _KNV);
                    break;
                }
                case RKQ.Insert:
                {
                    WIV.KNV _KNV = new WIV.KNV(I);
                    // Media other than Miscellaneous first gets a companion row made with the copy
                    // constructor. That row has no content_id, so GetMessagePieces does not return
                    // it.
                    if (I.LW != ZALRELIN.Device.MediaType.Miscellaneous)
                    {
                        WIV.KNV _KNV2 = new WIV.KNV(_KNV);
                        num = SaveRecord("insert into msg_pieces", I, _KNV2);
                    }
                    // The main row is inserted last, so I.NL and the returned count belong to it
                    // rather than to the companion row.
                    num = SaveRecord("insert into msg_pieces", I, _KNV);
                    break;
                }
            }
            return num;
        }

        /// <summary>
        /// Empties madrid_attachment, msg_pieces, msg_group and message, in that order, as one
        /// batch.
        /// </summary>
        public int OL()
        {
            return database.I(ClearAllStatements, FYV.I);
        }

        /// <summary>
        /// Deletes the chat's messages and then its msg_group row, using chat.NL as the id.
        /// </summary>
        private int DeleteChat(YMV chat)
        {
            return database.I(DeleteChatStatements, new SQLiteParameter[]
            {
            new SQLiteParameter("@chat_id", chat.NL)
            });
        }

        /// <summary>
        /// Deletes the message's pieces first and then the message row.
        /// </summary>
        private int DeleteMessage(HMV message)
        {
            return database.I(DeleteMessageStatements, new SQLiteParameter[]
            {
            new SQLiteParameter("@message_id", message.NL)
            });
        }

        private int DeleteAttachment(ZMV attachment)
        {
            return database.I(DeleteAttachmentStatements, new SQLiteParameter[]
            {
            new SQLiteParameter("@attachment_id", attachment.NL)
            });
        }

        /// <summary>
        /// The row id from database.I() is cast to int.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int)database.I();
        }

        /// <summary>
        /// Counts every row in the message table.
        /// </summary>
        public int Z()
        {
            return Convert.ToInt32(database.I("select count(*) from message"));
        }

        /// <summary>
        /// Existing group_member rows that match both the group id and the exact address.
        /// </summary>
        private IList<FNV> GetGroupMembers(int groupId, string address)
        {
            return database.I<WIV.FNV>("select * from group_member where group_id=@group_id and address=@address", new SQLiteParameter[]
            {
            new SQLiteParameter("@group_id", groupId),
            new SQLiteParameter("@address", address)
            });
        }

        private IList<TNV> GetChats()
        {
            return database.I<WIV.TNV>(@"select chat.ROWID as id, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, handle.address as number from msg_group as chat left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, count(case when msg.read == 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id order by date desc, id desc");
        }

        private IList<HNV> GetAllMessages()
        {
            return database.I<WIV.HNV>(@"select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ");
        }

        private IList<HNV> GetChatMessages(int chatId)
        {
            return database.I<WIV.HNV>(@"select message.ROWID as id, message.subject, message.text, message.date,  message.address as number, message.read as is_read, message.flags from message left outer join (select group_id, group_concat(address, ';') as address from group_member group by group_id) as handle on message.group_id=handle.group_id  where message.group_id=@chat_id", new SQLiteParameter[]
            {
            new SQLiteParameter("@chat_id", chatId)
            });
        }

        /// <summary>
        /// Pieces whose content_id is null are skipped. The rest are sorted by content_id, which is
        /// part_id + 1 for rows written by KNV(ZMV).
        /// </summary>
        private IList<ZNV> GetMessagePieces(int messageId)
        {
            return database.I<WIV.ZNV>("select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id", new SQLiteParameter[]
            {
            new SQLiteParameter("@msg_id", messageId)
            });
        }


        /// <summary>
        /// Fields named after the column aliases of the chat list query.
        /// </summary>
        internal class TNV
        {
            public int id;
            public int msgcount;
            public int unread_count;
            public int lastmsgid;
            public string number;
            public string text;
            public long date;

            public TNV()
            {
            }
        }

        internal partial class HNV
        {
            /// <summary>
            /// Fields match the columns and aliases of the message queries.
            /// </summary>
            public int id;
            public string subject;
            public string text;
            public string number;
            public long date;
            public bool is_read;
            public int flags;
            public HNV()
            { 
            }
        }

        internal partial class ZNV
        {
            /// <summary>
            /// Fields match the msg_pieces columns read by the "select *" query.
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

            public ZNV()
            { }
        }

        [XmlRoot("msg_group")]
        internal partial class YNV
        {
            /// <summary>
            /// Fields written as a msg_group row.
            /// </summary>
            public int ROWID;
            public int type;
            public int newest_message;
            public int unread_count;
            public int hash;

            /// <summary>
            /// Joins the last four characters of each address, or the whole address when it is
            /// shorter, and hashes the UTF-8 bytes. For example, "12345678" and "99" give "567899".
            /// A null or empty array gives 0.
            /// </summary>
            private int ComputeHash(string[] addresses)
            {
                if (addresses == null || addresses.Length <= 0)
                {
                    return 0;
                }
                StringBuilder stringBuilder = new StringBuilder();
                string[] array = addresses;
                for (int i = 0; i < array.Length; i++)
                {
                    string text = array[i];
                    if (text.Length > 4)
                    {
                        stringBuilder.Append(text.Substring(text.Length - 4));
                    }
                    else
                    {
                        stringBuilder.Append(text);
                    }
                }
                return ComputeHash(Encoding.UTF8.GetBytes(stringBuilder.ToString()));
            }

            /// <summary>
            /// Starting from -2128831035, each byte is XORed into the running value and the result
            /// is multiplied by 16777619. Null or empty input gives 0.
            /// </summary>
            private int ComputeHash(byte[] bytes)
            {
                int result;
                if (bytes == null || bytes.Length <= 0)
                {
                    result = 0;
                }
                else
                {
                    long num = 0L;
                    long num2 = -2128831035L;
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // The long is never masked. Only the low 32 bits survive the final cast,
                        // and they don't depend on the higher bits.
                        num = 16777619L * (num2 ^ (int)bytes[i]);
                        num2 = num;
                    }
                    result = (int)num2;
                }
                return result;
            }
        }

        [XmlRoot("madrid_attachment")]
        internal class ENV
        {
            /// <summary>
            /// A madrid_attachment row filled from an attachment's QT data.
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

            public ENV(ZMV I)
            {
                SLV qT = I.QT;

                this.ROWID = qT.id;
                this.attachment_guid = qT.I;
                this.created_date = (long)GYN.PL(qT.createTime);
                this.start_date = (long)GYN.PL(qT.modifiedTime);
                this.filename = qT.path;

                // The UTI type comes from the MIME type when there is one, otherwise from the
                // extension. With neither, it stays null.
                if (!string.IsNullOrEmpty(qT.mimeType))
                {
                    this.uti_type = YKN.LL(qT.mimeType);
                }
                else if (!string.IsNullOrEmpty(qT.extension))
                {
                    this.uti_type = YKN.WL(qT.extension);
                }

                this.mime_type = qT.mimeType;
                // Every row built here has transfer_state 5 and message_id -1.
                this.transfer_state = 5;
                this.is_incoming = I.JU.QJ == VTP.Incoming;
                this.message_id = -1;
            }
        }

        [XmlRoot("msg_pieces")]
        internal class KNV
        {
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
            /// Builds the companion row for an existing piece. It keeps message_id and part_id,
            /// sets preview_part to that part_id, and leaves content_type empty and ROWID and
            /// content_id unset.
            /// </summary>
            public KNV(WIV.KNV I)
            {
                this.message_id = I.message_id;
                this.part_id = I.part_id;
                this.preview_part = I.part_id;
                this.content_type = string.Empty;
                this.version = 1;
            }

            /// <summary>
            /// The msg_pieces row for attachment I. ROWID comes from QT.id and message_id from
            /// I.JU.NL.
            /// </summary>
            public KNV(ZMV I)
            {
                SLV qT = I.QT;
                this.ROWID = qT.id;
                this.message_id = I.JU.NL;
                this.content_loc = qT.fileName;
                this.content_type = I.ZL;

                int jU = I.JU;

                // When jU is zero or more, it becomes part_id and content_id becomes jU+1 as text,
                // so 0 gives "1". A negative jU leaves content_id null, and GetMessagePieces never
                // returns such a row.
                if (jU >= 0)
                {
                    this.part_id = jU;
                    this.content_id = (jU + 1).ToString();
                }

                // Pieces with no content type, or of Miscellaneous media, get flags 4. Their text,
                // if any, is stored as UTF-8 bytes in data.
                if (string.IsNullOrEmpty(I.ZL) || I.LW == WsMultimedia.MediaType.Miscellaneous)
                {
                    this.flags = 4;

                    if (!string.IsNullOrEmpty(qT.text))
                        this.data = Encoding.UTF8.GetBytes(qT.text);
                }

                this.version = 1;
                this.preview_part = -1;
            }
        }

        [XmlRoot("group_member")]
        internal class FNV
        {
            /// <summary>
            /// A group_member row, used for both lookups and inserts.
            /// </summary>
            public int ROWID;
            public int group_id;
            public string address;
            public string country;
        }

        [SQLiteFunction(Arguments = 1, Name = "read", FuncType = FunctionType.Scalar)]
        private class UNV : SQLiteFunction
        {
            /// <summary>
            /// The one-argument SQL function "read". It returns its argument as an int, or 33 when
            /// DEV.I reports no arguments.
            /// </summary>
            public override object Invoke(object[] args)
            {
                if (DEV.I(args) < 1)
                {
                    return 33;
                }
                return Convert.ToInt32(args[0]);
            }
        }

        [SQLiteFunction(Arguments = 1, Name = "delete_attachment_path", FuncType = FunctionType.Scalar)]
        private class DIV : SQLiteFunction
        {
            /// <summary>
            /// The SQL function "delete_attachment_path" returns its argument as a string, or an
            /// empty string when there is none.
            /// </summary>
            public override object Invoke(object[] args)
            {
                if (DEV.I(args) < 1)
                {
                    return string.Empty;
                }
                return Convert.ToString(args[0]);
            }
        }

        [SQLiteFunction(Arguments = 2, Name = "before_delete_attachment_path", FuncType = FunctionType.Scalar)]
        private class LIV : SQLiteFunction
        {
            /// <summary>
            /// The two-argument SQL function "before_delete_attachment_path". It is true only when
            /// the first argument converts to an int above 0 and the second is a non-empty string.
            /// Too few arguments, or an exception during the check, gives false.
            /// </summary>
            public override object Invoke(object[] args)
            {
                bool bFlag = true;

                if (DEV.I(args) < 2)
                {
                    return false;
                }

                try
                {
                    int cc = Convert.ToInt32(args[0]);
                    if (string.IsNullOrEmpty(args[1].ToString()) || cc <= 0)
                    {
                        bFlag = false;
                    }
                }
                catch
                {
                    bFlag = false;
                }

                return bFlag;
            }
        }

        [XmlRoot("madrid_chat")]
        internal partial class CNV
        {
            /// <summary>
            /// Fields written as a message row by BL through "insert into message".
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

        public enum GNV
        {
            I = 0,
            Z = 0,
            DL = 2,
            LL = 3,
            WL = 5,
            QL = 33,
            BL = 35,
            VL = 16387
        }
    }
}
