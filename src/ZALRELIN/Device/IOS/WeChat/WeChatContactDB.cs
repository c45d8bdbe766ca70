using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// The WeChat contact database (Documents/&lt;account&gt;/DB/WCDB_Contact.sqlite): one Friend
    /// row per user name (the account, a friend, a chat room "...@chatroom" or an official account
    /// "gh_..."; the user name is what threads and the MD5 folder and table names use); names and head
    /// image addresses are protobuf blobs (dbContactRemark: 1 nickname, 2 alias, 3 remark;
    /// dbContactHeadImage: 2 small, 3 large image).
    /// </summary>
    internal sealed class WeChatContactDB : IWeChatContactDB
    {
        private readonly AppSqliteFile db;

        public WeChatContactDB(string dbPath)
            : this(dbPath, false)
        {
        }

        /// <summary>Database file at dbPath, opened for writing when needCheckCreateDB is set.</summary>
        public WeChatContactDB(string dbPath, bool needCheckCreateDB)
        {
            db = new AppSqliteFile(dbPath, needCheckCreateDB);
        }

        public bool Exists
        {
            get { return db.Exists; }
        }

        public int GetContactCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM Friend");
        }

        public IEnumerable<BaseWeChatContactRecord> GetItems()
        {
            List<BaseWeChatContactRecord> result = new List<BaseWeChatContactRecord>();
            using (SQLiteCommand command = db.Command("SELECT rowid, userName, type, dbContactRemark, dbContactHeadImage FROM Friend"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseWeChatContactRecord record = new BaseWeChatContactRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.username = AppSqliteFile.GetString(reader, 1);
                    record.flag = AppSqliteFile.GetInt(reader, 2);
                    record.encodename = AppSqliteFile.Md5(record.username);
                    record.type = ToContactType(record.username);
                    byte[] remark = AppSqliteFile.GetBytes(reader, 3);
                    string nickname = WeChatProtobuf.GetString(remark, 1);
                    record.alias = WeChatProtobuf.GetString(remark, 2);
                    record.description = WeChatProtobuf.GetString(remark, 3);
                    // The WeChat ID shown to people is the alias when one is set, else the user name.
                    record.wechatid = record.alias.Length > 0 ? record.alias : record.username;
                    record.name = record.description.Length > 0 ? record.description : nickname;
                    byte[] images = AppSqliteFile.GetBytes(reader, 4);
                    record.headimages = new string[] { WeChatProtobuf.GetString(images, 2), WeChatProtobuf.GetString(images, 3) };
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// Address of the large (else small) head image of the contact whose user name hashes to
        /// the given MD5 (how WeChat names the account folder); empty when none does.
        /// </summary>
        public string GetHeadImage(string userNameMd5)
        {
            foreach (BaseWeChatContactRecord record in GetItems())
            {
                if (string.Equals(record.encodename, userNameMd5, StringComparison.OrdinalIgnoreCase))
                {
                    return record.headimages[1].Length > 0 ? record.headimages[1] : record.headimages[0];
                }
            }
            return string.Empty;
        }

        private static WechatContactType ToContactType(string userName)
        {
            if (userName.EndsWith("@chatroom"))
            {
                return WechatContactType.ChatRoom;
            }
            if (userName.StartsWith("gh_"))
            {
                return WechatContactType.OfficialAccount;
            }
            return userName.Length > 0 ? WechatContactType.Friend : WechatContactType.Unknown;
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
