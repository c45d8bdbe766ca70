/*
 * Reads contacts, groups and accounts out of three SQLite-backed stores whose file paths come from
 * a CNF object, and builds QMF, RMF and SMF objects tied to an SLF owner. The constructor first
 * picks the contact query texts from the device's major version, then opens the address-book,
 * accounts and images stores; of the three, only a failure opening the accounts store is caught
 * and logged. The contact and group reads load the account list into a cached field once, because
 * every contact and group is matched to its account by store id. ReadContact fans out into
 * per-kind readers for multi-values, dates, group memberships, complex values and the image, then
 * calls AcceptChanges on the loaded collections. Dispose closes the three stores.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;

    internal partial class YMF : IDisposable
    {
        /// <summary>
        /// Wrapper over the address-book file; contact rows, group rows, members, multi-values,
        /// child entries and memberships are all queried through it.
        /// </summary>
        private ZKK addressBookDb;
        /// <summary>
        /// Queried only by ReadImage, with UB first and VB as the fallback.
        /// </summary>
        private ZKK imagesDb;
        /// <summary>
        /// Opened inside a try block in the constructor. If that failed, it stays null, and
        /// LookupAccountName falls into its catch and returns an empty name.
        /// </summary>
        private ZKK accountsDb;
        private SLF owner;
        /// <summary>
        /// Filled by I(ZMF.I, false) on the first contact or group read and then reused. Contacts
        /// and groups find their account by comparing the account's NHB with their own store id.
        /// </summary>
        private List<SMF> accounts;
        private CNF paths;
        /// <summary>
        /// Names already given to accounts; GetUniqueName checks it before handing out a name. It
        /// is never cleared in this class, so names from an earlier account load still count on a
        /// later one.
        /// </summary>
        private List<string> usedNames;
        private XYE deviceInfo;
        private int counter;
        /// <summary>
        /// Set once ReadImage gets a SQLite Corrupt result; from then on, image reads are skipped
        /// for the rest of this instance's life.
        /// </summary>
        private bool imagesDbCorrupt;
        /// <summary>
        /// Select list for a person query: it renames ABPerson columns to short aliases such as id,
        /// org, createTime and uuid, and takes the store name and type from the joined ABStore row
        /// b.
        /// </summary>
        public const string gi = "SELECT a.ROWID as id, First, Last, Middle, FirstPhonetic as FirstPro, MiddlePhonetic as MiddlePro, LastPhonetic as LastPro, Organization as org, Department as depart, Note as note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate as createTime, ModificationDate as modifyTime, a.ExternalIdentifier as exIdentify, StoreID as accountId, DisplayName as displayName, a.ExternalModificationTag as exModifyTag, a.ExternalUUID as uuid, FirstSortSection as firstSec, LastSortSection as lastSec, FirstSortLanguageIndex as firstIndex, LastSortLanguageIndex as lastIndex, PersonLink, ImageURI as uri, IsPreferredName, b.Name as storeName, b.Type as storeType ";
        /// <summary>
        /// Fragment that starts with a comma, so it only forms valid SQL when appended after a
        /// column list such as gi.
        /// </summary>
        public const string gj = ", a.PreviousFamilyName as Maiden ";
        /// <summary>
        /// The LEFT JOIN keeps persons whose StoreID matches no ABStore row; storeName and
        /// storeType then come back null.
        /// </summary>
        public const string gk = " FROM ABPerson a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
        /// <summary>
        /// BB, CB and DB are filled by I(Version) before any read. I(ZMF) runs BB for ZMF.I, CB for
        /// ZMF.Z and DB for ZMF.AB.
        /// </summary>
        public string BB;
        public string CB;
        public string DB;
        /// <summary>
        /// EB is the shared first piece of FB, GB and HB, each made by ZAG.I with a different
        /// second piece. IB builds JB, KB and LB from the same three second pieces.
        /// </summary>
        private static string EB = VZF.I(0x42F4);
        public static string FB = ZAG.I(EB, VZF.I(0x451E));
        public static string GB = ZAG.I(EB, VZF.I(0x4539));
        public static string HB = ZAG.I(EB, VZF.I(0x4556));
        private static string IB = VZF.I(0x458B);
        public static string JB = ZAG.I(IB, VZF.I(0x451E));
        public static string KB = ZAG.I(IB, VZF.I(0x4539));
        public static string LB = ZAG.I(IB, VZF.I(0x4556));
        /// <summary>
        /// amv runs MB for ZMF.I, OB for ZMF.Z and NB for ZMF.AB. NB uses the same second piece
        /// that I(Version) combines with BB to make DB.
        /// </summary>
        public static string MB = VZF.I(0x488B);
        public static string NB = ZAG.I(MB, VZF.I(0x428C));
        public static string OB = ZAG.I(MB, VZF.I(0x4A59));
        /// <summary>
        /// Run by ReadGroup with the group's TB as its single parameter; the result becomes the
        /// member list.
        /// </summary>
        public static string PB = VZF.I(0x4A7C);
        /// <summary>
        /// Run by ReadGroupMemberships with the contact's TB; each returned row becomes one
        /// membership entry.
        /// </summary>
        public static string QB = VZF.I(0x4B08);
        /// <summary>
        /// Run by ReadMultiValues, ReadDates and ReadComplexValues with the contact's TB and a kind
        /// number.
        /// </summary>
        public static string RB = VZF.I(0x4BA0);
        public static string SB = VZF.I(0x4D38);
        /// <summary>
        /// Run by ReadComplexValues with one value id to fetch the key/value child entries of that
        /// complex value.
        /// </summary>
        public static string TB = ZAG.I(SB, VZF.I(0x4E28));
        /// <summary>
        /// UB and VB are the two image queries; VB is tried only when UB returns null.
        /// </summary>
        public static string UB = VZF.I(0x4E67);
        public static string VB = VZF.I(0x4EE4);
        /// <summary>
        /// Static, so it is built once on the first address entry read by any instance and then
        /// shared. It maps each known entry key to the slot index used by the switch in
        /// ReadComplexValues.
        /// </summary>
        private static Dictionary<string, int> addressKeys;

        public YMF(CNF paths, SLF owner, XYE deviceInfo)
        {
            // The query texts are chosen before anything else, from the version held in
            // deviceInfo.
            this.I(deviceInfo.I.I);
            // The address-book path is the only one checked up front; the accounts and images
            // paths are handed to ZKK without a check.
            if (!File.Exists(paths.VF))
            {
                throw new ArgumentException(VZF.I(0x42AF));
            }
            this.addressBookDb = new ZKK(paths.VF);
            // A failure here is only logged through VPK.I, so the instance is still built for
            // contact and group reads, with accountsDb left null.
            try
            {
                this.accountsDb = new ZKK(paths.XF);
            }
            catch (Exception exception)
            {
                VPK.I(exception);
            }
            this.imagesDb = new ZKK(paths.WF);
            this.owner = owner;
            this.paths = paths;
            this.usedNames = new List<string>();
            this.deviceInfo = deviceInfo;
        }

        ~YMF()
        {
            // The finalizer path does the same closing work as Dispose.
            this.I(false);
        }

        public void Dispose()
        {
            this.I(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes each store that is still open through its I() method and sets the field to null,
        /// so a second call finds nothing left to close.
        /// </summary>
        public void I(bool disposing)
        {
            if (this.accountsDb != null)
            {
                this.accountsDb.I();
                this.accountsDb = null;
            }
            if (this.addressBookDb != null)
            {
                this.addressBookDb.I();
                this.addressBookDb = null;
            }
            if (this.imagesDb != null)
            {
                this.imagesDb.I();
                this.imagesDb = null;
            }
        }

        /// <summary>
        /// Runs the query that matches the ZMF value and turns each row into a QMF through
        /// ReadContact. A ZMF value other than the three listed leaves the query as an empty
        /// string. Any exception, whether from loading accounts, running the query or reading one
        /// row, is logged through VPK.Z, and the contacts added up to that point are returned.
        /// </summary>
        public List<QMF> I(ZMF type)
        {
            string query = string.Empty;
            switch (type)
            {
                case ZMF.I:
                    query = this.BB;
                    break;

                case ZMF.Z:
                    query = this.CB;
                    break;

                case ZMF.AB:
                    query = this.DB;
                    break;
            }
            List<QMF> list = new List<QMF>();
            try
            {
                // The account cache must exist before any row is read, because ReadContact calls
                // this.accounts.Find on it.
                if (this.accounts == null)
                {
                    this.accounts = this.I(ZMF.I, false);
                }
                using (DataTable table = this.addressBookDb.I(query))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        QMF contact = this.ReadContact(row);
                        list.Add(contact);
                    }
                }
            }
            catch (Exception exception)
            {
                VPK.Z(VZF.I(0x2ECE), exception);
            }
            return list;
        }

        /// <summary>
        /// Passes true for the flag that the cached loads in I(ZMF) and amv set to false. The
        /// result is returned to the caller and is not stored in the accounts cache.
        /// </summary>
        public List<SMF> amu(ZMF type)
        {
            return this.I(type, true);
        }

        /// <summary>
        /// Group version of I(ZMF): it maps the ZMF value to MB, OB or NB, loads the account cache
        /// if needed and builds one RMF per row with ReadGroup. Errors are logged through VPK.I,
        /// and the groups built so far are returned.
        /// </summary>
        public List<RMF> amv(ZMF type)
        {
            string query = string.Empty;
            switch (type)
            {
                case ZMF.I:
                    query = MB;
                    break;

                case ZMF.Z:
                    query = OB;
                    break;

                case ZMF.AB:
                    query = NB;
                    break;
            }
            List<RMF> list = new List<RMF>();
            try
            {
                if (this.accounts == null)
                {
                    this.accounts = this.I(ZMF.I, false);
                }
                using (DataTable table = this.addressBookDb.I(query))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        RMF group = this.ReadGroup(row);
                        list.Add(group);
                    }
                }
            }
            catch (Exception exception)
            {
                VPK.I(exception);
            }
            return list;
        }

        private static bool IsLocalAccount(SMF account)
        {
            // True only when all three tests pass: ZZF.I matches BE against the same fixed name
            // that ReadAccount gives type-0 accounts, VI is DAI.Z as set in that same case, and
            // NHB is at least zero.
            return ((ZZF.I(account.BE, VZF.I(0x2853)) && (account.VI == DAI.Z)) && (account.NHB >= 0));
        }

        private RMF ReadGroup(DataRow row)
        {
            // Reads the name and TB from the row and sets BT.Z to a fixed piece combined with TB.
            // It then reads OHB and NHB, copies the matching account's name and type label, loads
            // the member list through PB and sets SI to the member count. AU is called last, after
            // every field is set.
            string name = UKK.I(row, VZF.I(0x2F3A));
            RMF group = new RMF(this.owner, name);
            group.TB = UKK.I(row, VZF.I(0x2F43));
            ((HPF) group.BT).Z = ZAG.I(VZF.I(0x2F48), group.TB.ToString());
            group.OHB = UKK.I(row, VZF.I(0x2F55));
            group.NHB = UKK.I(row, VZF.I(0x2F64));
            // Find returns null when no cached account has this store id; MG and NG are then left
            // unset.
            SMF account = this.accounts.Find(item => item.NHB == group.OHB);
            if (account != null)
            {
                group.MG = account.BE;
                group.NG = account.UI;
            }
            List<string> members = this.addressBookDb.I(PB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x2F77), group.TB) });
            group.BT.members = members;
            group.SI = members.Count;
            group.AU();
            return group;
        }

        private string LookupAccountName(string identifier)
        {
            // Two-step lookup in the accounts store. The first query, keyed by identifier, keeps
            // only the first row, taking column 1 as the name and column 0 as an account id. When
            // an id was found, a second query keyed by that id replaces the name. On an error, the
            // name read so far is returned: empty, or the first-step name if the second query
            // failed.
            string name = string.Empty;
            string accountId = string.Empty;
            try
            {
                using (SQLiteDataReader reader = this.accountsDb.I(VZF.I(0x2F8A), new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x3048), identifier) }))
                {
                    while (reader.Read())
                    {
                        name = reader.GetValue(1).ToString();
                        accountId = reader.GetValue(0).ToString();
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(accountId))
                {
                    name = this.accountsDb.I(VZF.I(0x3053), new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x30E1), accountId) });
                }
                return name;
            }
            catch (Exception exception)
            {
                VPK.I(exception);
                return name;
            }
        }

        /// <summary>
        /// Builds one SMF from an account row. VI starts as DAI.AB and changes only for type 0. BE
        /// is chosen by row type, and GetUniqueName is used wherever a name is generated rather
        /// than looked up.
        /// </summary>
        private SMF ReadAccount(DataRow row, bool withDetails)
        {
            SMF account = new SMF {
                VI = DAI.AB
            };
            // NHB is first filled from the row id; at the end of the method it is overwritten with
            // the identifier only when one was read, which needs withDetails to be set.
            account.NHB = UKK.I(row, VZF.I(0x2F43));
            string name = UKK.I(row, VZF.I(0x2F3A));
            string typeInfo = UKK.I(row, VZF.I(0x30E8));
            string identifier = string.Empty;
            string accountName = string.Empty;
            // The accounts-store lookup runs only when withDetails is set. The cached load passes
            // false, so it never touches accountsDb and keeps the row id in NHB.
            if (withDetails)
            {
                identifier = UKK.I(row, VZF.I(0x30FD));
                if (!string.IsNullOrEmpty(identifier))
                {
                    accountName = this.LookupAccountName(identifier);
                }
            }
            int type = UKK.I(row, VZF.I(0x3120));
            // When this column passes the LCG.I test and its text contains both markers, the
            // account is returned early. The type switch, the WI comparison and the NHB overwrite
            // are then all skipped.
            if (LCG.I(row[VZF.I(0x3129)]) == null)
            {
                string value = row[VZF.I(0x3129)].ToString();
                if (value.Contains(VZF.I(0x3138)) && value.Contains(VZF.I(0x3141)))
                {
                    account.UI = this.GetAccountTypeName(ANF.AB);
                    account.BE = this.GetUniqueName(VZF.I(0x2E4B));
                    account.WI = false;
                    return account;
                }
            }
            switch (type)
            {
                case 0:
                    account.UI = this.GetAccountTypeName(ANF.I);
                    account.VI = DAI.Z;
                    account.BE = VZF.I(0x2853);
                    // The fixed name is added directly instead of through GetUniqueName. A second
                    // type-0 row therefore gets the same name, while later generated names still
                    // avoid it.
                    this.usedNames.Add(account.BE);
                    break;

                case 1:
                    account.UI = this.GetAccountTypeName(ANF.BB);
                    if (!string.IsNullOrEmpty(accountName))
                    {
                        account.BE = accountName;
                    }
                    else
                    {
                        // For type 1, a name found by LookupAccountName wins; otherwise the row's
                        // name is combined with a fixed suffix and made unique.
                        account.BE = this.GetUniqueName(ZAG.I(name, VZF.I(0x3152)));
                    }
                    break;

                default:
                {
                    string label = string.Empty;
                    // For any other type, the type is detected from typeInfo. The name comes from
                    // the lookup first, then the label produced by detection, and last a unique
                    // name built from the type label.
                    account.UI = this.GetAccountTypeName(this.DetectAccountType(typeInfo, ref label));
                    if (string.IsNullOrEmpty(accountName))
                    {
                        account.BE = !string.IsNullOrEmpty(label) ? label : this.GetUniqueName(account.UI);
                    }
                    else
                    {
                        account.BE = accountName;
                    }
                    break;
                }
            }
            // WI is true only when the type label matches one fixed text through ZZF.I.
            account.WI = ZZF.I(account.UI, VZF.I(0x3165));
            if (!string.IsNullOrEmpty(identifier))
            {
                account.NHB = identifier;
            }
            return account;
        }

        /// <summary>
        /// Chooses a parser by major version: 5 goes to the Ios5 parser, 6 and 7 to the Ios6
        /// parser. Any other version clears the label and returns ANF.FB, the same fallback both
        /// parsers use.
        /// </summary>
        private ANF DetectAccountType(string typeInfo, ref string label)
        {
            switch (this.deviceInfo.I.I.Major)
            {
                case 5:
                    return this.DetectAccountTypeIos5(typeInfo, ref label);

                case 6:
                case 7:
                    return this.DetectAccountTypeIos6(typeInfo, ref label);

                default:
                    label = string.Empty;
                    return ANF.FB;
            }
        }

        private ANF DetectAccountTypeIos6(string typeInfo, ref string label)
        {
            ANF custom = ANF.FB;
            label = string.Empty;
            // Text containing this marker returns ANF.Z at once, with the label already cleared.
            if (typeInfo.Contains(VZF.I(0x3170)))
            {
                return ANF.Z;
            }
            // The parts are only scanned when the second marker is present; otherwise the method
            // returns ANF.FB with an empty label.
            string[] parts = typeInfo.Split(new string[] { VZF.I(0x318B) }, StringSplitOptions.RemoveEmptyEntries);
            if (typeInfo.Contains(VZF.I(0x318E)))
            {
                string host = string.Empty;
                foreach (string part in parts)
                {
                    if (part.Contains(VZF.I(0x319F)))
                    {
                        int index = part.IndexOf(VZF.I(0x319F));
                        int end = part.LastIndexOf(VZF.I(0x418));
                        // The host starts three characters past the match and ends before the last
                        // end marker. Example: match at index 4 and end marker at 12 give
                        // Substring(7, 5), the characters 7 to 11. When the end marker is at or
                        // before index + 3, this part is skipped and the second marker is tried on
                        // the same part.
                        if ((index + 3) < end)
                        {
                            host = part.Substring(index + 3, (end - index) - 3);
                            // The label is the whole part with the marker replaced, taken from the
                            // first part that yields a host; the loop then stops.
                            label = part.Replace(VZF.I(0x319F), VZF.I(0x31A6));
                            break;
                        }
                    }
                    if (part.Contains(VZF.I(0x31A9)))
                    {
                        int index = part.IndexOf(VZF.I(0x31A9));
                        int end = part.LastIndexOf(VZF.I(0x418));
                        if ((index + 5) < end)
                        {
                            host = part.Substring(index + 5, (end - index) - 5);
                            label = part.Replace(VZF.I(0x31A9), VZF.I(0x31A6));
                            break;
                        }
                    }
                }
                // The test is on the lower-cased host, and the first substring is checked before
                // the second. A label may be set while the type stays ANF.FB.
                if (!string.IsNullOrEmpty(host))
                {
                    if (host.ToLower().Contains(VZF.I(0x31B4)))
                    {
                        custom = ANF.CB;
                    }
                    else if (host.ToLower().Contains(VZF.I(0x31BF)))
                    {
                        custom = ANF.EB;
                    }
                }
            }
            return custom;
        }

        private ANF DetectAccountTypeIos5(string typeInfo, ref string label)
        {
            // Only text beginning with one of these two prefixes is parsed; any other text gets an
            // empty label and ANF.FB.
            if (typeInfo.StartsWith(VZF.I(0x31C6)) || typeInfo.StartsWith(VZF.I(0x31D5)))
            {
                // The text is split at the first occurrence of this marker. The piece after it is
                // cut at the first separator, and its dot-separated parts are checked for one
                // fixed part that means ANF.Z.
                int index = typeInfo.IndexOf(VZF.I(0x31A6));
                string prefix = typeInfo.Substring(0, index);
                string rest = typeInfo.Substring(index + 1);
                rest = rest.Substring(0, rest.IndexOf(VZF.I(0x318B)));
                // RemoveEmptyEntries drops the empty pieces that doubled or trailing dots would
                // produce.
                string[] parts = rest.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                ANF custom = ANF.FB;
                foreach (string part in parts)
                {
                    if (ZZF.I(part.ToLower(), VZF.I(0x31E6)))
                    {
                        custom = ANF.Z;
                        break;
                    }
                }
                // Both start prefixes are replaced by ECG.I before the host markers are looked
                // for.
                prefix = prefix.Replace(VZF.I(0x31C6), ECG.I).Replace(VZF.I(0x31D5), ECG.I);
                string host = string.Empty;
                if (prefix.Contains(VZF.I(0x31A9)))
                {
                    // Unlike the Ios6 parser, the host here keeps the marker itself, because
                    // Substring starts at the marker's index.
                    host = prefix.Substring(prefix.IndexOf(VZF.I(0x31A9))).ToLower();
                    label = prefix.Replace(VZF.I(0x31A9), VZF.I(0x31A6));
                }
                else if (prefix.Contains(VZF.I(0x319F)))
                {
                    host = prefix.Substring(prefix.IndexOf(VZF.I(0x319F))).ToLower();
                    label = prefix.Replace(VZF.I(0x319F), VZF.I(0x31A6));
                }
                else
                {
                    label = string.Empty;
                }
                // Host tests are skipped once the ANF.Z part was found. Their order decides ties:
                // a host containing both the first and the second substring yields ANF.DB.
                if (!string.IsNullOrEmpty(host) && (custom != ANF.Z))
                {
                    if (host.Contains(VZF.I(0x31F3)))
                    {
                        return ANF.DB;
                    }
                    if (host.Contains(VZF.I(0x31BF)))
                    {
                        return ANF.EB;
                    }
                    if (host.Contains(VZF.I(0x31B4)))
                    {
                        return ANF.CB;
                    }
                }
                return custom;
            }
            label = string.Empty;
            return ANF.FB;
        }

        private string ResolveLabel(string rawLabel)
        {
            // Same as the two-argument form, with the key thrown away.
            string key;
            return this.ResolveLabel(rawLabel, out key);
        }

        private string ResolveLabel(string rawLabel, out string key)
        {
            // A label wrapped in the start and end markers is a built-in key: both markers are
            // replaced by ECG.I, and WPF.Z maps the key to a UPF value whose number, as text,
            // becomes the label. Unknown keys are kept as text. Any custom text, as well as the
            // default and plain labels, is registered through owner.ZT.NHB; numeric labels return
            // without that call.
            string label = string.Empty;
            key = string.Empty;
            if (rawLabel.StartsWith(VZF.I(0x31FE)) && rawLabel.EndsWith(VZF.I(0x3207)))
            {
                key = rawLabel.Replace(VZF.I(0x31FE), ECG.I);
                key = key.Replace(VZF.I(0x3207), ECG.I);
                UPF labelType = WPF.Z(key);
                // The ZZF.I test lets the one key that maps to 0 be stored as "0" instead of being
                // treated as custom text.
                if ((labelType != 0) || ZZF.I(key, VZF.I(0x297E)))
                {
                    label = ((int) labelType).ToString();
                }
                else
                {
                    label = key;
                    this.owner.ZT.NHB(label);
                }
                return label;
            }
            else if (string.IsNullOrEmpty(rawLabel))
            {
                // An empty raw label falls back to the text BJN.I gives for this pair of
                // arguments.
                label = BJN.I(VZF.I(0x2989), VZF.I(0x297E));
            }
            else
            {
                label = rawLabel;
            }
            this.owner.ZT.NHB(label);
            return label;
        }

        private void ReadMultiValues(QMF contact, BNF kind)
        {
            // Runs RB for one contact and kind, and sends each row to the collection for that
            // kind. Each stored item gets BT.Z from a shared format with a kind code (3, 4, 22 or
            // 23), the contact's TB and the row id. BNF.DB rows are not stored as items; their
            // non-empty values are joined into WG through GAG.I with a separator.
            try
            {
                using (DataTable table = this.addressBookDb.I(RB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x3210), contact.TB), new SQLiteParameter(VZF.I(0x3223), (int) kind) }))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        QMF.ZLF value = this.ReadMultiValue(row);
                        int rowId = UKK.I(row, VZF.I(0x3236));
                        switch (kind)
                        {
                            case BNF.I:
                                // Example: for contact TB 57 and row id 9, the format receives {3,
                                // 57, 9}.
                                value.BT.Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x324B), new object[] { 3, contact.TB, rowId });
                                contact.GH.Add(value);
                                break;

                            case BNF.Z:
                                value.BT.Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x324B), new object[] { 4, contact.TB, rowId });
                                contact.FH.Add(value);
                                break;

                            case BNF.EB:
                                value.BT.Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x324B), new object[] { 22, contact.TB, rowId });
                                contact.KH.Add(value);
                                break;

                            case BNF.DB:
                                if (!string.IsNullOrEmpty(value.WH))
                                {
                                    contact.WG = GAG.I(contact.WG, value.WH, VZF.I(0x318B));
                                }
                                break;

                            case BNF.FB:
                                value.BT.Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x324B), new object[] { 23, contact.TB, rowId });
                                contact.DU.Add(value);
                                break;

                            default:
                                // This throw is caught below and only logged, together with the
                                // kind name; rows added before it stay in the contact.
                                throw new ArgumentException(ZAG.I(kind.ToString(), VZF.I(0x3262)));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                VPK.I(ZAG.I(VZF.I(0x328B), kind.ToString()), UPK.DB);
                VPK.I(exception);
            }
        }

        private QMF.ZLF ReadMultiValue(DataRow row)
        {
            // ResolveLabel also registers custom labels on the owner, so reading a value can
            // change the owner's label list.
            string rawLabel = UKK.I(row, VZF.I(0x32B8));
            string value = UKK.I(row, VZF.I(0x32C3));
            string label = this.ResolveLabel(rawLabel);
            return new QMF.ZLF(label, value) { TB = UKK.I(row, VZF.I(0x32CE)) };
        }

        /// <summary>
        /// Dates use kind number 12 of the same RB query. Only rows whose value passes the LCG.I
        /// test are kept: the value is read as a double of seconds, turned into a DateTime by
        /// YNK.CB, and given a BT.Z built from the contact's TB and the row id. Other rows are
        /// skipped without a log entry.
        /// </summary>
        private void ReadDates(QMF contact)
        {
            try
            {
                using (DataTable table = this.addressBookDb.I(RB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x3210), contact.TB), new SQLiteParameter(VZF.I(0x3223), 12) }))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        if (LCG.I(row[VZF.I(0x32C3)]) == null)
                        {
                            double seconds = Convert.ToDouble(row[VZF.I(0x32C3)]);
                            DateTime time = YNK.CB(seconds);
                            string rawLabel = UKK.I(row, VZF.I(0x32B8));
                            int rowId = UKK.I(row, VZF.I(0x3236));
                            string label = this.ResolveLabel(rawLabel);
                            QMF.FMF date = new QMF.FMF(label, time);
                            date.BT.Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x32D5), new object[] { contact.TB, rowId });
                            contact.NH.Add(date);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                VPK.I(VZF.I(0x32EA), UPK.DB);
                VPK.I(exception);
            }
        }

        /// <summary>
        /// Not wrapped in a try block. A failure here escapes through ReadContact into the catch in
        /// I(ZMF), which ends that read, so this contact and all later rows are left out of the
        /// result.
        /// </summary>
        private void ReadGroupMemberships(QMF contact)
        {
            using (DataTable table = this.addressBookDb.I(QB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x3309), contact.TB) }))
            {
                foreach (DataRow row in table.Rows)
                {
                    int groupId = UKK.I(row, VZF.I(0x2F43));
                    QMF.BMF item = new QMF.BMF(contact) {
                        VH = groupId
                    };
                    contact.EH.Add(item);
                }
            }
            // The membership list has AcceptChanges called here; ReadContact's later AcceptChanges
            // calls do not include EH.
            contact.EH.AcceptChanges();
        }

        private void ReadComplexValues(QMF contact, BNF kind)
        {
            // Handles three kinds. BNF.AB builds an address whose fields come from child entries;
            // BNF.CB builds an item with a value, two child fields and a BT.Z; BNF.GB builds an
            // item with an empty value and three child fields. Any other kind throws, and the
            // catch below logs it.
            try
            {
                using (DataTable table = this.addressBookDb.I(RB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x3210), contact.TB), new SQLiteParameter(VZF.I(0x3223), (int) kind) }))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string rawLabel = UKK.I(row, VZF.I(0x32B8));
                        int valueId = UKK.I(row, VZF.I(0x32CE));
                        int rowId = UKK.I(row, VZF.I(0x3236));
                        switch (kind)
                        {
                            case BNF.AB:
                            {
                                string label = this.ResolveLabel(rawLabel);
                                QMF.DMF address = new QMF.DMF(label) {
                                    TB = valueId
                                };
                                ((HPF) address.BT).Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x324B), new object[] { 5, contact.TB, rowId });
                                using (DataTable entries = this.addressBookDb.I(TB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x331E), valueId) }))
                                {
                                    foreach (DataRow entry in entries.Rows)
                                    {
                                        string key = UKK.I(entry, VZF.I(0x32B8));
                                        string value = UKK.I(entry, VZF.I(0x32C3));
                                        // Entries with a null key are skipped before the
                                        // dictionary lookup, because TryGetValue throws
                                        // ArgumentNullException on a null key.
                                        if (key == null)
                                        {
                                            continue;
                                        }
                                        if (addressKeys == null)
                                        {
                                            addressKeys = new Dictionary<string, int>(7) {
                                                { VZF.I(0x3333), 0 },
                                                { VZF.I(0x3342), 1 },
                                                { VZF.I(0x334D), 2 },
                                                { VZF.I(0x3356), 3 },
                                                { VZF.I(0x336D), 4 },
                                                { VZF.I(0x337A), 5 },
                                                { VZF.I(0x3381), 6 }
                                            };
                                        }
                                        int index;
                                        // Keys missing from the table are ignored. Example: a key
                                        // mapped to index 3 fills BI.
                                        if (addressKeys.TryGetValue(key, out index))
                                        {
                                            switch (index)
                                            {
                                                case 0:
                                                    address.AI = value;
                                                    break;

                                                case 1:
                                                    address.CI = value;
                                                    break;

                                                case 2:
                                                    address.DI = value;
                                                    break;

                                                case 3:
                                                    address.BI = value;
                                                    break;

                                                case 4:
                                                    address.EI = value;
                                                    break;

                                                case 5:
                                                    address.FI = value;
                                                    break;

                                                case 6:
                                                    address.II = value;
                                                    break;
                                            }
                                        }
                                    }
                                }
                                contact.IH.Add(address);
                                break;
                            }

                            case BNF.CB:
                            {
                                string key;
                                string label = this.ResolveLabel(rawLabel, out key);
                                string value = UKK.I(row, VZF.I(0x32C3));
                                QMF.CMF item = new QMF.CMF(label, value) {
                                    TB = valueId
                                };
                                item.BT.Z = string.Format(NumberFormatInfo.InvariantInfo, VZF.I(0x324B), new object[] { 13, contact.TB, rowId });
                                using (DataTable entries = this.addressBookDb.I(TB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x331E), valueId) }))
                                {
                                    foreach (DataRow entry in entries.Rows)
                                    {
                                        string entryKey = UKK.I(entry, VZF.I(0x32B8));
                                        string entryValue = UKK.I(entry, VZF.I(0x32C3));
                                        if (ZZF.I(entryKey, VZF.I(0x3398)))
                                        {
                                            item.YH = entryValue;
                                        }
                                        else if (ZZF.I(entryKey, VZF.I(0x33A7)))
                                        {
                                            item.WH = entryValue;
                                        }
                                    }
                                }
                                // NHB is called only after the child entries are read, so it
                                // receives the final YH.
                                item.NHB(label, item.YH, item.YH);
                                contact.HH.ListAdd(item);
                                item.AU();
                                break;
                            }

                            case BNF.GB:
                            {
                                string label = this.ResolveLabel(rawLabel);
                                QMF.CMF item = new QMF.CMF(label, string.Empty) {
                                    TB = valueId
                                };
                                using (DataTable entries = this.addressBookDb.I(TB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x331E), valueId) }))
                                {
                                    foreach (DataRow entry in entries.Rows)
                                    {
                                        string entryKey = UKK.I(entry, VZF.I(0x32B8));
                                        string entryValue = UKK.I(entry, VZF.I(0x32C3));
                                        if (ZZF.I(entryKey, VZF.I(0x3398)))
                                        {
                                            item.YH = entryValue;
                                        }
                                        else if (ZZF.I(entryKey, VZF.I(0x33B8)))
                                        {
                                            item.WH = entryValue;
                                        }
                                        else if (ZZF.I(entryKey, VZF.I(0x33A7)))
                                        {
                                            item.BE = entryValue;
                                        }
                                    }
                                }
                                // Unlike the BNF.CB case, no BT.Z is set and NHB is not called
                                // before the item is added.
                                contact.CU.ListAdd(item);
                                item.AU();
                                break;
                            }

                            default:
                                throw new ArgumentException(ZAG.I(VZF.I(0x33BF), kind.ToString()));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                VPK.I(VZF.I(0x341C), UPK.DB);
                VPK.I(exception);
            }
        }

        private void ReadImage(QMF contact)
        {
            // Once the images store has reported corruption, no further image query is made.
            if (!this.imagesDbCorrupt)
            {
                try
                {
                    object data = this.imagesDb.I(UB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x343D), contact.TB) });
                    if (data == null)
                    {
                        data = this.imagesDb.I(VB, new SQLiteParameter[] { new SQLiteParameter(VZF.I(0x343D), contact.TB) });
                    }
                    if (data != null)
                    {
                        // Whatever the query returned is converted by NCG.I and stored in VG; a
                        // null result leaves VG unset.
                        contact.VG = NCG.I(data);
                    }
                }
                catch (SQLiteException exception)
                {
                    // Only the Corrupt result code disables later image reads. Other SQLite errors
                    // and any other exception are just logged, and the next contact tries again.
                    if (exception.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        this.imagesDbCorrupt = true;
                    }
                    VPK.I(exception);
                }
                catch (Exception exception2)
                {
                    VPK.I(exception2);
                }
            }
        }

        /// <summary>
        /// Builds one QMF from a person row, in this order: scalar fields, account match, birthday,
        /// dates, organization, multi-values, memberships, complex values, image, and last BT.Z,
        /// AcceptChanges and AU. Except for ReadGroupMemberships, each per-kind reader catches its
        /// own errors, so one failing kind leaves the others in place.
        /// </summary>
        private QMF ReadContact(DataRow row)
        {
            QMF contact = new QMF(this.owner);
            contact.PHB = UKK.I(row, VZF.I(0x3452));
            contact.NHB = UKK.I(row, VZF.I(0x2F64));
            // The contact's PHB is matched against the cached accounts' NHB. When nothing matches,
            // MG and NG stay unset.
            SMF account = this.accounts.Find(item => item.NHB == contact.PHB);
            if (account != null)
            {
                contact.MG = account.BE;
                contact.NG = account.UI;
            }
            // XG and SB use the same rule, written in opposite branch order: when LCG.I returns
            // null, the value is read as Int64 and converted by YNK.CB; otherwise
            // DateTime.MinValue is used.
            contact.XG = (LCG.I(row[VZF.I(0x3465)]) != null) ? DateTime.MinValue : YNK.CB((double) Convert.ToInt64(row[VZF.I(0x3465)]));
            contact.RG = UKK.I(row, VZF.I(0x347A));
            contact.BH = UKK.I(row, VZF.I(0x3483));
            contact.OG = UKK.I(row, VZF.I(0x3492));
            contact.AH = UKK.I(row, VZF.I(0x349D));
            contact.TB = UKK.I(row, VZF.I(0x2F43));
            contact.QG = UKK.I(row, VZF.I(0x34AE));
            contact.CH = UKK.I(row, VZF.I(0x34BB));
            contact.SB = (LCG.I(row[VZF.I(0x34CE)]) == null) ? YNK.CB((double) Convert.ToInt64(row[VZF.I(0x34CE)])) : DateTime.MinValue;
            contact.YG = UKK.I(row, VZF.I(0x34E3));
            contact.ZG = UKK.I(row, VZF.I(0x34F0));
            // The column is read only if the query returned it, since the DataRow indexer throws
            // for an unknown column name.
            if (row.Table.Columns.Contains(VZF.I(0x34FD)))
            {
                contact.BU = UKK.I(row, VZF.I(0x34FD));
            }
            string firstValue = UKK.I(row, VZF.I(0x350A));
            if (!string.IsNullOrEmpty(firstValue))
            {
                // LH and MH get a value only when the column text is non-empty.
                contact.LH.I(firstValue);
            }
            string secondValue = UKK.I(row, VZF.I(0x351B));
            if (!string.IsNullOrEmpty(secondValue))
            {
                contact.MH.I(secondValue);
            }
            object birthdayValue = row[VZF.I(0x2A9A)];
            // The birthday is stored twice: in NH with the label "11", added before ReadDates so
            // it comes first, and in BT.birthday. A conversion failure is logged with the raw
            // value, and the rest of the contact is still read.
            if ((birthdayValue != null) && (LCG.I(birthdayValue) == null))
            {
                try
                {
                    double seconds = Convert.ToDouble(birthdayValue);
                    DateTime time = YNK.CB(seconds);
                    QMF.FMF birthday = new QMF.FMF(11.ToString(), time);
                    contact.NH.ListAdd(birthday);
                    contact.BT.birthday = time;
                }
                catch (Exception exception)
                {
                    VPK.I(string.Format(VZF.I(0x3524), birthdayValue), exception);
                }
            }
            this.ReadDates(contact);
            string organization = UKK.I(row, VZF.I(0x3555));
            string department = UKK.I(row, VZF.I(0x355C));
            string jobTitle = UKK.I(row, VZF.I(0x3569));
            // One EMF entry is made only when the organization, department or job title is
            // non-empty. Organization is passed as its second argument, job title goes to MI and
            // department to JI.
            if ((!string.IsNullOrEmpty(organization) || !string.IsNullOrEmpty(department)) || !string.IsNullOrEmpty(jobTitle))
            {
                QMF.EMF emf = new QMF.EMF(BJN.I(VZF.I(0x28D3), VZF.I(0x28CA)), organization, string.Empty) {
                    MI = jobTitle,
                    JI = department
                };
                contact.JH.Add(emf);
            }
            this.ReadMultiValues(contact, BNF.I);
            this.ReadMultiValues(contact, BNF.Z);
            this.ReadMultiValues(contact, BNF.EB);
            this.ReadMultiValues(contact, BNF.DB);
            this.ReadMultiValues(contact, BNF.FB);
            this.ReadGroupMemberships(contact);
            this.ReadComplexValues(contact, BNF.AB);
            this.ReadComplexValues(contact, BNF.CB);
            this.ReadComplexValues(contact, BNF.GB);
            this.ReadImage(contact);
            ((HPF) contact.BT).Z = contact.TB.ToString();
            // AcceptChanges runs once everything is loaded; AU is called after these, as the last
            // step.
            contact.FH.AcceptChanges();
            contact.GH.AcceptChanges();
            contact.HH.AcceptChanges();
            contact.OH.AcceptChanges();
            contact.IH.AcceptChanges();
            contact.JH.AcceptChanges();
            contact.KH.AcceptChanges();
            contact.LH.AcceptChanges();
            contact.MH.AcceptChanges();
            contact.NH.AcceptChanges();
            contact.DU.AcceptChanges();
            contact.CU.AcceptChanges();
            contact.AU();
            return contact;
        }

        private string GetAccountTypeName(ANF type)
        {
            // Each ANF value maps to its own BJN.I text pair. ANF.FB and any value not listed give
            // the same fallback pair.
            switch (type)
            {
                case ANF.EB:
                    return BJN.I(VZF.I(0x357A), VZF.I(0x3597));

                case ANF.BB:
                    return BJN.I(VZF.I(0x359E), VZF.I(0x35C5));

                case ANF.CB:
                    return BJN.I(VZF.I(0x35D6), VZF.I(0x35F7));

                case ANF.Z:
                    return BJN.I(VZF.I(0x3602), VZF.I(0x3625));

                case ANF.FB:
                    return BJN.I(VZF.I(0x2EFE), VZF.I(0x2F1F));

                case ANF.I:
                    return BJN.I(VZF.I(0x285E), VZF.I(0x287F));

                case ANF.DB:
                    return BJN.I(VZF.I(0x3632), VZF.I(0x2B1D));

                case ANF.AB:
                    return BJN.I(VZF.I(0x3653), VZF.I(0x2E4B));
            }
            return BJN.I(VZF.I(0x2EFE), VZF.I(0x2F1F));
        }

        /// <summary>
        /// Returns the name unchanged the first time it is seen. After that, it tries GAG.I(name,
        /// separator, n) for n = 1, 2, and so on. Example: if the name and its variant with 1 are
        /// both taken, the variant with 2 is recorded and returned.
        /// </summary>
        private string GetUniqueName(string name)
        {
            if (!this.usedNames.Contains(name))
            {
                this.usedNames.Add(name);
                return name;
            }
            int num = 1;
            while (true)
            {
                string candidate = GAG.I(name, VZF.I(0x367A), num.ToString());
                if (!this.usedNames.Contains(candidate))
                {
                    this.usedNames.Add(candidate);
                    return candidate;
                }
                num++;
            }
        }

        /// <summary>
        /// Major version 8 or lower selects one base query text, and 9 or higher another. CB and DB
        /// are that base combined by ZAG.I with two different pieces, so all three follow the same
        /// version choice.
        /// </summary>
        public void I(Version version)
        {
            this.BB = (version.Major <= 8) ? VZF.I(0x3C93) : VZF.I(0x367D);
            this.CB = ZAG.I(this.BB, VZF.I(0x4267));
            this.DB = ZAG.I(this.BB, VZF.I(0x428C));
        }

        /// <summary>
        /// Ten fixed key names as compile-time constants: three for service values (username,
        /// service, url) and seven for address parts.
        /// </summary>
        public static class VMF
        {
            public const string I = "username";
            public const string Z = "service";
            public const string AB = "url";
            public const string BB = "Country";
            public const string CB = "Street";
            public const string DB = "ZIP";
            public const string EB = "State";
            public const string FB = "City";
            public const string GB = "CountryCode";
            public const string HB = "SubLocality";
        }
    }
}
