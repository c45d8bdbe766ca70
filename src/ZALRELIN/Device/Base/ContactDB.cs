using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Reads the address book pulled from the device: AddressBook.sqlitedb (contacts, groups,
    /// stores and multi-values), AddressBookImages.sqlitedb (pictures) and Accounts3.sqlite (account
    /// user names). The images and accounts databases are optional; a missing one leaves the
    /// pictures or account names empty. Columns that older system versions lack are read as empty.
    /// </summary>
    internal class ContactDB : IDisposable
    {
        private readonly SQLiteConnection addressDb;
        private readonly SQLiteConnection imagesDb;
        private readonly SQLiteConnection accountsDb;
        private readonly Dictionary<string, HashSet<string>> columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<int, string> labels;
        private Dictionary<int, string> entryKeys;

        /// <summary>
        /// Opens the address book read-only; it must exist. The other two are opened when present.
        /// The tables are read the same way on every system version (<paramref name="version"/>);
        /// columns a version lacks read as empty.
        /// </summary>
        public ContactDB(string accountDBPath, string addressDBPath, string addressImageDBPath, Version version)
        {
            if (!File.Exists(addressDBPath))
            {
                throw new FileNotFoundException("address book database not found", addressDBPath);
            }
            this.addressDb = Open(addressDBPath);
            if (!string.IsNullOrEmpty(addressImageDBPath) && File.Exists(addressImageDBPath))
            {
                this.imagesDb = Open(addressImageDBPath);
            }
            if (!string.IsNullOrEmpty(accountDBPath) && File.Exists(accountDBPath))
            {
                this.accountsDb = Open(accountDBPath);
            }
        }

        public void Dispose()
        {
            this.addressDb.Dispose();
            if (this.imagesDb != null)
            {
                this.imagesDb.Dispose();
            }
            if (this.accountsDb != null)
            {
                this.accountsDb.Dispose();
            }
        }

        #region Accounts

        /// <summary>
        /// The contact stores (ABStore) in ROWID order, filtered by the kind of data selected.
        /// </summary>
        public List<DBContactAccount> GetAccounts(SelectDataKind kind)
        {
            List<DBContactAccount> list = new List<DBContactAccount>();
            if (!HasTable(addressDb, "ABStore"))
            {
                // Before stores existed every contact was on the phone.
                if (kind != SelectDataKind.ExcludeLocal)
                {
                    list.Add(new DBContactAccount { Id = 0, Name = "Local", Type = 0 });
                }
                return list;
            }
            string sql = "SELECT ROWID, " + Column(addressDb, "ABStore", "Name") + ", " + Column(addressDb, "ABStore", "Type") + ", "
                + Column(addressDb, "ABStore", "ExternalIdentifier") + ", " + Column(addressDb, "ABStore", "ExternalSyncTag") + ", "
                + Column(addressDb, "ABStore", "AccountID") + " FROM ABStore" + StoreFilter(kind, "ROWID") + " ORDER BY ROWID";
            using (SQLiteCommand command = new SQLiteCommand(sql, addressDb))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DBContactAccount account = new DBContactAccount();
                    account.Id = GetInt(reader, 0);
                    account.Name = GetString(reader, 1);
                    account.Type = GetInt(reader, 2);
                    account.exIdentify = GetString(reader, 3);
                    account.syncTag = GetString(reader, 4);
                    account.AccountName = GetAccountUserName(GetInt(reader, 5));
                    list.Add(account);
                }
            }
            return list;
        }

        /// <summary>
        /// The user name of an ABAccount, looked up by its identifier in the accounts database.
        /// </summary>
        private string GetAccountUserName(int accountId)
        {
            if (accountId <= 0 || accountsDb == null || !HasTable(addressDb, "ABAccount") || !HasTable(accountsDb, "ZACCOUNT"))
            {
                return null;
            }
            string identifier = ScalarString(addressDb, "SELECT AccountIdentifier FROM ABAccount WHERE ROWID = @id", "@id", accountId);
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            return ScalarString(accountsDb, "SELECT ZUSERNAME FROM ZACCOUNT WHERE ZIDENTIFIER = @id", "@id", identifier);
        }

        #endregion

        #region Contacts

        public int GetContactCount(SelectDataKind kind)
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM ABPerson" + StoreFilter(kind, "StoreID"), addressDb))
            {
                return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The contacts in ROWID order, filtered by store.
        /// </summary>
        public List<DBContactItem> GetContacts(SelectDataKind kind)
        {
            bool hasStores = HasTable(addressDb, "ABStore");
            string sql = "SELECT p.ROWID, " + Column(addressDb, "ABPerson", "GUID", "p") + ", " + Column(addressDb, "ABPerson", "StoreID", "p") + ", "
                + (hasStores ? "s.Type" : "0") + ", "
                + Column(addressDb, "ABPerson", "CreationDate", "p") + ", " + Column(addressDb, "ABPerson", "ModificationDate", "p") + ", "
                + Column(addressDb, "ABPerson", "First", "p") + ", " + Column(addressDb, "ABPerson", "FirstPhonetic", "p") + ", "
                + Column(addressDb, "ABPerson", "Middle", "p") + ", " + Column(addressDb, "ABPerson", "MiddlePhonetic", "p") + ", "
                + Column(addressDb, "ABPerson", "Last", "p") + ", " + Column(addressDb, "ABPerson", "LastPhonetic", "p") + ", "
                + Column(addressDb, "ABPerson", "Prefix", "p") + ", " + Column(addressDb, "ABPerson", "Suffix", "p") + ", "
                + Column(addressDb, "ABPerson", "PreviousFamilyName", "p") + ", " + Column(addressDb, "ABPerson", "Nickname", "p") + ", "
                + Column(addressDb, "ABPerson", "Note", "p") + ", " + Column(addressDb, "ABPerson", "Organization", "p") + ", "
                + Column(addressDb, "ABPerson", "Department", "p") + ", " + Column(addressDb, "ABPerson", "JobTitle", "p") + ", "
                + Column(addressDb, "ABPerson", "Birthday", "p")
                + " FROM ABPerson p" + (hasStores ? " LEFT JOIN ABStore s ON p.StoreID = s.ROWID" : string.Empty)
                + StoreFilter(kind, "p.StoreID") + " ORDER BY p.ROWID";
            List<DBContactItem> list = new List<DBContactItem>();
            using (SQLiteCommand command = new SQLiteCommand(sql, addressDb))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DBContactItem item = new DBContactItem();
                    item.Id = GetInt(reader, 0);
                    item.Key = item.Id.ToString(CultureInfo.InvariantCulture);
                    item.guid = GetString(reader, 1);
                    item.storeId = GetInt(reader, 2);
                    item.storeType = GetInt(reader, 3);
                    item.createTime = GetDouble(reader, 4);
                    item.modifyTime = GetDouble(reader, 5);
                    item.First = GetString(reader, 6);
                    item.FirstPro = GetString(reader, 7);
                    item.Middle = GetString(reader, 8);
                    item.MiddlePro = GetString(reader, 9);
                    item.Last = GetString(reader, 10);
                    item.LastPro = GetString(reader, 11);
                    item.Prefix = GetString(reader, 12);
                    item.Suffix = GetString(reader, 13);
                    item.Maiden = GetString(reader, 14);
                    item.Nickname = GetString(reader, 15);
                    item.note = GetString(reader, 16);
                    item.org = GetString(reader, 17);
                    item.depart = GetString(reader, 18);
                    item.JobTitle = GetString(reader, 19);
                    item.Birthday = GetDouble(reader, 20);
                    list.Add(item);
                }
            }
            foreach (DBContactItem item in list)
            {
                item.PictureData = GetPicture(item.Id);
            }
            return list;
        }

        /// <summary>
        /// The full size image of the contact, else its latest thumbnail, else null.
        /// </summary>
        private byte[] GetPicture(int contactId)
        {
            if (imagesDb == null)
            {
                return null;
            }
            byte[] data = null;
            if (HasTable(imagesDb, "ABFullSizeImage"))
            {
                data = ScalarBytes(imagesDb, "SELECT data FROM ABFullSizeImage WHERE record_id = @id ORDER BY ROWID DESC LIMIT 1", contactId);
            }
            if (data == null && HasTable(imagesDb, "ABThumbnailImage"))
            {
                data = ScalarBytes(imagesDb, "SELECT data FROM ABThumbnailImage WHERE record_id = @id ORDER BY ROWID DESC LIMIT 1", contactId);
            }
            return data;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The text entries of one kind (phone numbers, e-mails, URLs, related names, ringtones).
        /// </summary>
        public List<DBContactNormalPropertyItem> GetNormalProperties(DBContactItem contact, PropertyKind kind)
        {
            List<DBContactNormalPropertyItem> list = new List<DBContactNormalPropertyItem>();
            foreach (MultiValue value in GetMultiValues(contact, kind))
            {
                DBContactNormalPropertyItem item = new DBContactNormalPropertyItem();
                value.CopyTo(item);
                item.Value = value.Value;
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The dates of the contact (anniversaries and other dates, the birthday is in ABPerson).
        /// </summary>
        public List<DBContactDatePropertyItem> GetDateProperties(DBContactItem contact, PropertyKind kind)
        {
            List<DBContactDatePropertyItem> list = new List<DBContactDatePropertyItem>();
            foreach (MultiValue value in GetMultiValues(contact, kind))
            {
                DBContactDatePropertyItem item = new DBContactDatePropertyItem();
                value.CopyTo(item);
                double seconds;
                item.Value = double.TryParse(value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : 0;
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The instant message or social profile entries: user name and service from the entry's
        /// sub-values.
        /// </summary>
        public List<DBContactIMPropertyItem> GetIMProperties(DBContactItem contact, PropertyKind kind)
        {
            List<DBContactIMPropertyItem> list = new List<DBContactIMPropertyItem>();
            foreach (MultiValue value in GetMultiValues(contact, kind))
            {
                Dictionary<string, string> entries = GetEntries(value.UID);
                DBContactIMPropertyItem item = new DBContactIMPropertyItem();
                value.CopyTo(item);
                item.Value = Entry(entries, "username") ?? value.Value;
                item.Service = Entry(entries, "service");
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The postal addresses of the contact from the sub-values of each address entry.
        /// </summary>
        public List<DBContactAddressPropertyItem> GetAddressProperties(DBContactItem contact, PropertyKind kind)
        {
            List<DBContactAddressPropertyItem> list = new List<DBContactAddressPropertyItem>();
            foreach (MultiValue value in GetMultiValues(contact, kind))
            {
                Dictionary<string, string> entries = GetEntries(value.UID);
                DBContactAddressPropertyItem item = new DBContactAddressPropertyItem();
                value.CopyTo(item);
                item.Street = Entry(entries, "Street");
                item.SubLocality = Entry(entries, "SubLocality");
                item.City = Entry(entries, "City");
                item.Province = Entry(entries, "State");
                item.PostalCode = Entry(entries, "ZIP");
                item.Country = Entry(entries, "Country");
                item.CountryCode = Entry(entries, "CountryCode");
                item.POBox = Entry(entries, "POBox");
                item.ExtendedData = Entry(entries, "SubAdministrativeArea");
                StringBuilder address = new StringBuilder();
                foreach (string part in new string[] { item.Street, item.City, item.Province, item.PostalCode, item.Country })
                {
                    if (!string.IsNullOrEmpty(part))
                    {
                        if (address.Length > 0)
                        {
                            address.Append('\n');
                        }
                        address.Append(part);
                    }
                }
                item.Address = address.ToString();
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The groups the contact is a member of.
        /// </summary>
        public List<DBContactGroupPropertyItem> GetGroupProperties(DBContactItem contact)
        {
            List<DBContactGroupPropertyItem> list = new List<DBContactGroupPropertyItem>();
            if (!HasTable(addressDb, "ABGroupMembers"))
            {
                return list;
            }
            using (SQLiteCommand command = new SQLiteCommand("SELECT group_id FROM ABGroupMembers WHERE member_id = @id ORDER BY group_id", addressDb))
            {
                command.Parameters.AddWithValue("@id", contact.Id);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new DBContactGroupPropertyItem { Id = GetInt(reader, 0) });
                    }
                }
            }
            return list;
        }

        #endregion

        #region Groups

        /// <summary>
        /// The groups in ROWID order with their members, filtered by store.
        /// </summary>
        public List<DBContactGroupItem> GetGroups(SelectDataKind kind)
        {
            List<DBContactGroupItem> list = new List<DBContactGroupItem>();
            if (!HasTable(addressDb, "ABGroup"))
            {
                return list;
            }
            bool hasStores = HasTable(addressDb, "ABStore");
            string sql = "SELECT g.ROWID, " + Column(addressDb, "ABGroup", "Name", "g") + ", " + Column(addressDb, "ABGroup", "StoreID", "g") + ", "
                + (hasStores ? "s.Type" : "0") + " FROM ABGroup g" + (hasStores ? " LEFT JOIN ABStore s ON g.StoreID = s.ROWID" : string.Empty)
                + StoreFilter(kind, "g.StoreID") + " ORDER BY g.ROWID";
            using (SQLiteCommand command = new SQLiteCommand(sql, addressDb))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DBContactGroupItem item = new DBContactGroupItem();
                    item.Id = GetInt(reader, 0);
                    item.Key = string.Format(CultureInfo.InvariantCulture, "Group/{0}", item.Id);
                    item.Name = GetString(reader, 1);
                    item.StoreID = GetInt(reader, 2);
                    item.storeType = GetInt(reader, 3);
                    item.members = new List<string>();
                    list.Add(item);
                }
            }
            if (HasTable(addressDb, "ABGroupMembers"))
            {
                foreach (DBContactGroupItem item in list)
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT member_id FROM ABGroupMembers WHERE group_id = @id ORDER BY member_id", addressDb))
                    {
                        command.Parameters.AddWithValue("@id", item.Id);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                item.members.Add(GetInt(reader, 0).ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
            }
            return list;
        }

        #endregion

        #region Multi-values

        /// <summary>
        /// A row of ABMultiValue with its label resolved.
        /// </summary>
        private class MultiValue
        {
            public int UID;
            public int Property;
            public int RecordId;
            public int Identifier;
            public string Label;
            public string Value;

            public void CopyTo(DBContactPropertyItem item)
            {
                item.UID = UID;
                item.Name = Label;
                item.Key = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", Property, RecordId, Identifier);
            }
        }

        private List<MultiValue> GetMultiValues(DBContactItem contact, PropertyKind kind)
        {
            List<MultiValue> list = new List<MultiValue>();
            if (!HasTable(addressDb, "ABMultiValue"))
            {
                return list;
            }
            Dictionary<int, string> labelNames = GetLabels();
            using (SQLiteCommand command = new SQLiteCommand(
                "SELECT UID, property, record_id, identifier, label, value FROM ABMultiValue WHERE record_id = @id AND property = @property ORDER BY UID", addressDb))
            {
                command.Parameters.AddWithValue("@id", contact.Id);
                command.Parameters.AddWithValue("@property", (int)kind);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MultiValue value = new MultiValue();
                        value.UID = GetInt(reader, 0);
                        value.Property = GetInt(reader, 1);
                        value.RecordId = GetInt(reader, 2);
                        value.Identifier = GetInt(reader, 3);
                        string label;
                        value.Label = LabelName(labelNames.TryGetValue(GetInt(reader, 4), out label) ? label : null);
                        value.Value = GetString(reader, 5);
                        list.Add(value);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The name of a property as the sync records give it: a system label ("_$!&lt;Mobile&gt;!$_")
        /// becomes the number of its label id ("3"), a label of the user's own stays as it is.
        /// </summary>
        private static string LabelName(string label)
        {
            if (label != null && label.Length > 8 && label.StartsWith("_$!<", StringComparison.Ordinal) && label.EndsWith(">!$_", StringComparison.Ordinal))
            {
                return ((int)PropertyLabelMapping.DBGetLabelId(label.Substring(4, label.Length - 8))).ToString(CultureInfo.InvariantCulture);
            }
            return label;
        }

        /// <summary>
        /// The labels by ROWID (ABMultiValueLabel).
        /// </summary>
        private Dictionary<int, string> GetLabels()
        {
            if (labels == null)
            {
                labels = ReadNames("ABMultiValueLabel");
            }
            return labels;
        }

        /// <summary>
        /// The sub-values of a multi-value by key name (ABMultiValueEntry with ABMultiValueEntryKey).
        /// </summary>
        private Dictionary<string, string> GetEntries(int parentId)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!HasTable(addressDb, "ABMultiValueEntry"))
            {
                return entries;
            }
            if (entryKeys == null)
            {
                entryKeys = ReadNames("ABMultiValueEntryKey");
            }
            using (SQLiteCommand command = new SQLiteCommand("SELECT key, value FROM ABMultiValueEntry WHERE parent_id = @id", addressDb))
            {
                command.Parameters.AddWithValue("@id", parentId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name;
                        if (entryKeys.TryGetValue(GetInt(reader, 0), out name) && !string.IsNullOrEmpty(name))
                        {
                            entries[name] = GetString(reader, 1);
                        }
                    }
                }
            }
            return entries;
        }

        private Dictionary<int, string> ReadNames(string table)
        {
            Dictionary<int, string> names = new Dictionary<int, string>();
            if (!HasTable(addressDb, table))
            {
                return names;
            }
            using (SQLiteCommand command = new SQLiteCommand("SELECT ROWID, value FROM " + table, addressDb))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names[GetInt(reader, 0)] = GetString(reader, 1);
                }
            }
            return names;
        }

        private static string Entry(Dictionary<string, string> entries, string key)
        {
            string value;
            return entries.TryGetValue(key, out value) ? value : null;
        }

        #endregion

        #region SQLite helpers

        private static SQLiteConnection Open(string path)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = path;
            builder.ReadOnly = true;
            SQLiteConnection connection = new SQLiteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The condition on the store column for the kind of data selected; the local store is 0.
        /// </summary>
        private static string StoreFilter(SelectDataKind kind, string storeColumn)
        {
            switch (kind)
            {
                case SelectDataKind.ExcludeLocal:
                    return " WHERE " + storeColumn + " <> 0";
                case SelectDataKind.OnlyLocal:
                    return " WHERE " + storeColumn + " = 0";
                default:
                    return string.Empty;
            }
        }

        private bool HasTable(SQLiteConnection db, string table)
        {
            return GetColumns(db, table).Count > 0;
        }

        /// <summary>
        /// The column, qualified by <paramref name="alias"/>, or NULL when the table lacks it.
        /// </summary>
        private string Column(SQLiteConnection db, string table, string column, string alias = null)
        {
            if (!GetColumns(db, table).Contains(column))
            {
                return "NULL";
            }
            return string.IsNullOrEmpty(alias) ? column : alias + "." + column;
        }

        private HashSet<string> GetColumns(SQLiteConnection db, string table)
        {
            string cacheKey = db.FileName + "|" + table;
            HashSet<string> set;
            if (!columns.TryGetValue(cacheKey, out set))
            {
                set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SQLiteCommand command = new SQLiteCommand("PRAGMA table_info(" + table + ")", db))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        set.Add(reader.GetString(1));
                    }
                }
                columns[cacheKey] = set;
            }
            return set;
        }

        private static string ScalarString(SQLiteConnection db, string sql, string name, object value)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, db))
            {
                command.Parameters.AddWithValue(name, value);
                object result = command.ExecuteScalar();
                return result == null || result is DBNull ? null : Convert.ToString(result, CultureInfo.InvariantCulture);
            }
        }

        private static byte[] ScalarBytes(SQLiteConnection db, string sql, int id)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, db))
            {
                command.Parameters.AddWithValue("@id", id);
                byte[] data = command.ExecuteScalar() as byte[];
                return data != null && data.Length > 0 ? data : null;
            }
        }

        private static string GetString(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture);
        }

        private static int GetInt(SQLiteDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
            {
                return 0;
            }
            int value;
            return int.TryParse(Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static double GetDouble(SQLiteDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
            {
                return 0;
            }
            double value;
            return double.TryParse(Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        #endregion
    }
}
