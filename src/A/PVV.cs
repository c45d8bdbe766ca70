/*
 * Loads a device's contact containers, groups and contacts from a local copy of its address-book
 * backup into the device's CT, BO and EJ collections. The entry method I(state) reuses a copy made
 * within the last three minutes, or copies the address book again through KWL. It then calls
 * LoadContacts, which holds a lock on EJ's SyncRoot while the nested AddressBookReader fills the
 * collections. The reader opens the address-book, images and accounts SQLite files and reads
 * containers first, then groups, then contacts, matching groups and contacts to a container by id.
 * For each contact it runs further queries for phones, emails, URLs, aliases, related names,
 * dates, addresses, instant messages, social profiles and an account value, with QVV choosing
 * which query variant from Queries runs.
 */
namespace A
{
    using I;
    using IOSConnection;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using ZALRELIN.Device.IOS.Protocols;
    using Syromex.MobileGo.Multimedia;
    using Syromex.MobileGo.Utils;

    internal class PVV : YMN
    {
        /// <summary>
        /// File names of the three databases and the suffixes of SQLite's shared-memory and
        /// write-ahead-log companion files; the paths actually opened are built from DAV.I values
        /// in I(state).
        /// </summary>
        private const string AddressBookFileName = "AddressBook.sqlitedb";
        private const string AccountsFileName = "Accounts3.sqlite";
        private const string ImagesFileName = "AddressBookImages.sqlitedb";
        private const string ShmSuffix = "-shm";
        private const string WalSuffix = "-wal";
        private KQV device;
        private string backupFolder;
        private string addressBookFile;
        private string imagesFile;
        private string accountsFile;
        /// <summary>
        /// When true, I(state) skips the three-minute reuse check and copies the address book
        /// again.
        /// </summary>
        private bool forceRefresh;
        private bool extraOption;
        /// <summary>
        /// Selects the query variant for every read and, for QVV.I, makes LoadContacts clear the
        /// device collections before filling them.
        /// </summary>
        private QVV mode;

        /// <summary>
        /// Only stores the arguments and sets FB; no file or device access happens until I(state)
        /// runs.
        /// </summary>
        public PVV(KQV device, bool forceRefresh, bool extraOption, PVV.QVV mode)
        {
            this.FB = DAV.I(8780);
            this.device = device;
            this.forceRefresh = forceRefresh;
            this.extraOption = extraOption;
            this.mode = mode;
        }

        /// <summary>
        /// Returns true only when a usable address-book file exists, base.ZL is false and
        /// LoadContacts returns true; because of the &amp;&amp; chain, LoadContacts is not called
        /// when either earlier check fails.
        /// </summary>
        protected override bool I(object state)
        {
            OJV ojv = this.device.JU;
            JVL jvl = ojv.ZW;
            this.backupFolder = KEN.I(BIV.I, jvl.I, DAV.I(4581));
            this.addressBookFile = KEN.I(this.backupFolder, DAV.I(8613), DAV.I(8636));
            this.imagesFile = KEN.I(this.backupFolder, DAV.I(8677), DAV.I(8694));
            this.accountsFile = KEN.I(this.backupFolder, DAV.I(8613), DAV.I(8727));
            bool flag = false;
            FileInfo fileInfo = new FileInfo(this.addressBookFile);
            // Reuse needs both the address book and the accounts file to exist, and the address
            // book to have been created or last written within three minutes. For example, a file
            // written 2.5 minutes ago gives a span of 2.5 ≤ 3 and skips the copy, while one
            // written 4 minutes ago with an older creation time forces a copy.
            if (!forceRefresh)
            {
                FileInfo fileInfo2 = new FileInfo(this.accountsFile);
                DateTime now = DateTime.Now;
                TimeSpan threshold = TimeSpan.FromMinutes(3.0);
                flag = (fileInfo.Exists && fileInfo2.Exists) && (((now - fileInfo.CreationTime) <= threshold) || ((now - fileInfo.LastWriteTime) <= threshold));
            }
            if (!flag)
            {
                string copySource = KEN.I(BIV.I, jvl.I);
                KWL kwl = new KWL(jvl, AMDeviceResKey.AddressBook, copySource, null, OAV.I);
                base.NB(kwl, null, 0, 0.95);
                this.device.JU.TL.xg = kwl.YV;
                // Refresh is needed because fileInfo was created before the copy and still holds
                // the earlier state. The copy counts as usable only when the file now exists with
                // at least 0x400 (1024) bytes, so a missing file or one under 1024 bytes stops the
                // load.
                fileInfo.Refresh();
                flag = fileInfo.Exists && (fileInfo.Length >= 0x400);
            }
            return (flag && (!base.ZL && this.LoadContacts(base.EV)));
        }

        /// <summary>
        /// Fills the containers (CT), groups (BO) and contacts (EJ) in that order. There is no
        /// catch here, so any exception escapes to I(state) after both finally blocks have run;
        /// otherwise the method returns true.
        /// </summary>
        private bool LoadContacts(double weight)
        {
            OJV ojv = this.device.JU;
            JVL jvl = ojv.ZW;
            // jvl.I and the jvl.Z call in the outer finally are paired around the whole load for
            // the AddressBook key, so Z runs even when reading throws.
            jvl.I(AMDeviceResKey.AddressBook);
            try
            {
                // Every clear and add below happens while this thread holds the EJ SyncRoot
                // monitor. The inner finally releases it before the outer finally calls jvl.Z.
                object syncRoot = this.device.EJ.SyncRoot;
                Monitor.Enter(syncRoot);
                try
                {
                    using (AddressBookReader reader = new AddressBookReader(this, this.device, this.device.JU.ZW))
                    {
                        // Only mode QVV.I clears the three collections first; the other modes add
                        // their rows to whatever the collections already hold.
                        if (this.mode == QVV.I)
                        {
                            this.device.EJ.ListClear();
                            this.device.BO.ListClear();
                            this.device.CT.Clear();
                        }
                        // GetContainers returns a fresh list and does not fill the reader's own
                        // containers field. GetGroups then fills that field separately, using mode
                        // QVV.I.
                        List<KBV> list = reader.GetContainers(this.mode);
                        base.QB(0.0 * weight);
                        foreach (KBV current in list)
                        {
                            this.device.CT.Add(current);
                        }
                        // CT is marked Loaded right after its rows are added and before any group
                        // is read; BO and EJ are marked only after the reader has been disposed.
                        this.device.CT.JU(EIN.Loaded);
                        base.QB(0.0 * weight);
                        List<EBV> list2 = reader.GetGroups(this.mode);
                        base.QB(0.0 * weight);
                        foreach (EBV current2 in list2)
                        {
                            this.device.BO.ListAdd(current2);
                            current2.DH();
                        }
                        base.QB(0.0 * weight);
                        List<YBV> list3 = reader.GetContacts(this.mode);
                        base.QB(0.0 * weight);
                        foreach (YBV current3 in list3)
                        {
                            this.device.EJ.ListAdd(current3);
                            current3.DH();
                        }
                    }
                    this.device.BO.JU(EIN.Loaded);
                    this.device.EJ.JU(EIN.Loaded);
                    base.QB(0.0 * weight);
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
                bool result = true;
                return result;
            }
            finally
            {
                jvl.Z(AMDeviceResKey.AddressBook);
            }
        }

        /// <summary>
        /// Read-only accessors for the paths set in I(state); AddressBookReader reads these three
        /// in its constructor.
        /// </summary>
        private string AddressBookPath
        {
            get
            {
                return this.addressBookFile;
            }
        }

        private string AccountsPath
        {
            get
            {
                return this.accountsFile;
            }
        }

        private string ImagesPath
        {
            get
            {
                return this.imagesFile;
            }
        }

        /// <summary>
        /// Holds open database handles for one load and must be disposed. The containers list,
        /// built on first use, is the lookup table that ReadGroup and ReadContact search by id.
        /// usedNames and customCount are shared between ReadContainers, ReadContainer and
        /// MakeUniqueName, and are reset at the start of every ReadContainers call.
        /// </summary>
        private class AddressBookReader : IDisposable
        {
            private EKQ addressBookDb;
            private EKQ accountsDb;
            private EKQ imagesDb;
            private KQV device;
            private List<KBV> containers;
            private PVV owner;
            private List<string> usedNames;
            private JVL connection;
            /// <summary>
            /// Number of custom containers at the tail of the list being built; non-custom entries
            /// are inserted in front of them.
            /// </summary>
            private int customCount;
            /// <summary>
            /// Set once an account lookup reports SQLite corruption; after that, ReadAccount does
            /// nothing for the rest of this reader's life.
            /// </summary>
            private bool accountsCorrupted;
            /// <summary>
            /// Predicate for IsDefaultContainer, created on first use and then shared by every
            /// reader instance because the field is static.
            /// </summary>
            private static Predicate<KBV> defaultContainerMatch;

            /// <summary>
            /// A missing address-book file throws ArgumentException before any database is opened.
            /// A failure opening the images file is passed to JKN.I and leaves imagesDb null, which
            /// ReadContainers treats as having no images. A failure opening the accounts file is
            /// not caught and escapes to LoadContacts.
            /// </summary>
            public AddressBookReader(PVV owner, KQV device, JVL connection)
            {
                if (!System.IO.File.Exists(owner.AddressBookPath))
                {
                    throw new ArgumentException(DAV.I(10684));
                }
                addressBookDb = new EKQ(owner.AddressBookPath);
                try
                {
                    imagesDb = new EKQ(owner.ImagesPath);
                }
                catch (Exception ex)
                {
                    JKN.I(ex);
                }
                accountsDb = new EKQ(owner.AccountsPath);
                this.device = device;
                this.owner = owner;
                usedNames = new List<string>();
                this.connection = connection;
            }

            /// <summary>
            /// Runs Dispose(false) when the reader is finalized without having been disposed.
            /// </summary>
            ~AddressBookReader()
            {
                Dispose(false);
            }

            /// <summary>
            /// SuppressFinalize after closing keeps the finalizer from running Dispose a second
            /// time.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The disposing flag is not consulted: both paths close the images, address-book and
            /// accounts handles through I() and null the fields, so a repeated call finds nulls and
            /// does nothing.
            /// </summary>
            public void Dispose(bool disposing)
            {
                if (imagesDb != null)
                {
                    imagesDb.I();
                    imagesDb = null;
                }
                if (addressBookDb != null)
                {
                    addressBookDb.I();
                    addressBookDb = null;
                }
                if (accountsDb != null)
                {
                    accountsDb.I();
                    accountsDb = null;
                }
            }

            /// <summary>
            /// The mode picks one of three query texts; a mode outside the switch leaves the SQL
            /// empty. Any exception, including one thrown from a single contact's helpers, is
            /// passed to JKN.Z and ends the read, and the contacts built so far are returned
            /// instead of an error.
            /// </summary>
            public List<YBV> GetContacts(QVV mode)
            {
                string sQL = string.Empty;
                switch (mode)
                {
                    case PVV.QVV.I:
                        sQL = PVV.Queries.ContactsPrimary;
                        break;
                    case PVV.QVV.Z:
                        sQL = PVV.Queries.ContactsSecondary;
                        break;
                    case PVV.QVV.DL:
                        sQL = PVV.Queries.ContactsTertiary;
                        break;
                }
                List<YBV> list = new List<YBV>();
                try
                {
                    // Containers are loaded with mode QVV.I whatever mode was requested, and only
                    // when GetGroups has not already loaded them.
                    if (containers == null)
                    {
                        containers = ReadContainers(PVV.QVV.I, false);
                    }
                    using (DataTable dataTable = addressBookDb.I(sQL))
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            YBV yBV = ReadContact(row);
                            list.Add(yBV);
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.Z(DAV.I(8807), ex);
                }
                return list;
            }

            public List<KBV> GetContainers(QVV mode)
            {
                return ReadContainers(mode, true);
            }

            /// <summary>
            /// Clearing usedNames and customCount first means each call hands out names from
            /// scratch; a second call during a load forgets the names given out earlier.
            /// </summary>
            private List<KBV> ReadContainers(QVV mode, bool includeAll)
            {
                usedNames.Clear();
                customCount = 0;
                string sQL = string.Empty;
                bool flag = imagesDb != null && imagesDb.I && addressBookDb.Z(DAV.I(8836));
                if (flag)
                {
                    switch (mode)
                    {
                        case PVV.QVV.I:
                            sQL = PVV.Queries.ImageContainersPrimary;
                            break;
                        case PVV.QVV.Z:
                            sQL = PVV.Queries.ImageContainersSecondary;
                            break;
                        case PVV.QVV.DL:
                            sQL = PVV.Queries.ImageContainersTertiary;
                            break;
                    }
                }
                else
                {
                    switch (mode)
                    {
                        case PVV.QVV.I:
                            sQL = PVV.Queries.ContainersPrimary;
                            break;
                        case PVV.QVV.Z:
                            sQL = PVV.Queries.ContainersSecondary;
                            break;
                        case PVV.QVV.DL:
                            sQL = PVV.Queries.ContainersTertiary;
                            break;
                    }
                }
                List<KBV> list = new List<KBV>();
                try
                {
                    using (DataTable dataTable = addressBookDb.I(sQL))
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            KBV kBV = ReadContainer(row, flag);
                            // A container whose label key equals the Unknown key from GetLabelKey
                            // counts as custom and is appended at the end of the list.
                            if (kBV.GP == RCR.I(DAV.I(8855), DAV.I(8888)))
                            {
                                list.Add(kBV);
                                customCount++;
                            }
                            else
                            {
                                // Other containers are inserted just before the custom block, so
                                // custom ones stay last. Example: with [A, C1] and customCount 1,
                                // a new B is inserted at 2 − 1 = 1, giving [A, B, C1].
                                bool flag2 = false;
                                // A system container with JU 0 and the main name is dropped when
                                // the list already holds one that IsDefaultContainer accepts, so
                                // the main entry is not listed twice.
                                if (kBV.YP == URP.System && kBV.JU == 0 && kBV.IB == DAV.I(7584))
                                {
                                    List<KBV> found = list;
                                    if (defaultContainerMatch == null)
                                    {
                                        defaultContainerMatch = new Predicate<KBV>(IsDefaultContainer);
                                    }
                                    flag2 = (found.Find(defaultContainerMatch) != null);
                                }
                                if (!flag2)
                                {
                                    list.Insert(list.Count - customCount, kBV);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(ex);
                }
                return list;
            }

            /// <summary>
            /// Uses the same mode selection and on-first-use container load as GetContacts; errors
            /// go to JKN.I, and the groups built so far are returned.
            /// </summary>
            public List<EBV> GetGroups(QVV mode)
            {
                string sQL = string.Empty;
                switch (mode)
                {
                    case PVV.QVV.I:
                        sQL = PVV.Queries.GroupsPrimary;
                        break;
                    case PVV.QVV.Z:
                        sQL = PVV.Queries.GroupsSecondary;
                        break;
                    case PVV.QVV.DL:
                        sQL = PVV.Queries.GroupsTertiary;
                        break;
                }
                List<EBV> list = new List<EBV>();
                try
                {
                    if (containers == null)
                    {
                        containers = ReadContainers(PVV.QVV.I, false);
                    }
                    using (DataTable dataTable = addressBookDb.I(sQL))
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            EBV eBV = ReadGroup(row);
                            list.Add(eBV);
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(ex);
                }
                return list;
            }

            /// <summary>
            /// The matcher carries the group into the Predicate, so Find compares each container's
            /// JU with the group's JU. The group id NL must be parsed before the QT.Z key and the
            /// member query, because both use it; the member count ZP is the length of the returned
            /// list.
            /// </summary>
            private EBV ReadGroup(DataRow row)
            {
                GroupMatcher matcher = new GroupMatcher();
                string name = ConvertHelper.ParseString(row[DAV.I(8915)]);
                matcher.Group = new EBV(device, name);
                matcher.Group.NL = ConvertHelper.ParseInt(row[DAV.I(8924)]);
                HVV info = matcher.Group.QT;
                string prefix = DAV.I(8929);
                int nL = matcher.Group.NL;
                // Example: a group id of 7 gives the DAV.I(8929) prefix followed by "7".
                info.Z = prefix + nL.ToString();
                matcher.Group.JU = ConvertHelper.ParseInt(row[DAV.I(8942)]);
                KBV kBV = this.containers.Find(new Predicate<KBV>(matcher.Matches));
                // Without a matching container, the group keeps whatever MV and JV its constructor
                // gave it.
                if (kBV != null)
                {
                    matcher.Group.MV = kBV.IB;
                    matcher.Group.JV = kBV.GP;
                }
                List<string> list = addressBookDb.I(PVV.Queries.GroupMembers, new SQLiteParameter[]
                {
                    new SQLiteParameter(DAV.I(8957), matcher.Group.NL)
                });
                matcher.Group.QT.members = list;
                matcher.Group.ZP = list.Count;
                matcher.Group.DH();
                return matcher.Group;
            }

            /// <summary>
            /// Two lookups on the images database. The first, by record id, gives a code in column
            /// 0 and a value in column 1, and only its first row is used. A non-empty code then
            /// replaces the result with a second lookup by that code; without a code, the column 1
            /// value is returned as it is. Errors go to JKN.I, and whatever result held at that
            /// point is returned, possibly empty.
            /// </summary>
            private string GetCountry(string recordId)
            {
                string result = string.Empty;
                string code = string.Empty;
                try
                {
                    using (SQLiteDataReader reader = imagesDb.I(DAV.I(8976), new SQLiteParameter[]
                    {
                        new SQLiteParameter(DAV.I(9166), recordId)
                    }))
                    {
                        while (reader.Read())
                        {
                            result = reader.GetValue(1).ToString();
                            code = reader.GetValue(0).ToString();
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(code))
                    {
                        result = imagesDb.I(DAV.I(9177), new SQLiteParameter[]
                        {
                            new SQLiteParameter(DAV.I(9319), code)
                        });
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    JKN.I(ex);
                    return result;
                }
            }

            /// <summary>
            /// Every container starts as URP.User and then gets a label key and display name from
            /// its row. The web-marker check comes first, then the numeric kind column: 0 is main,
            /// 1 is address, and anything else is parsed from the label text. Generated names go
            /// through MakeUniqueName so containers sharing a base name get distinct suffixes; the
            /// fixed main name and country names are used as they are.
            /// </summary>
            private KBV ReadContainer(DataRow row, bool withImages)
            {
                KBV container = new KBV();
                container.YP = URP.User;
                container.JU = ConvertHelper.ParseInt(row[DAV.I(8924)]);
                string name = ConvertHelper.ParseString(row[DAV.I(8915)]);
                string label = ConvertHelper.ParseString(row[DAV.I(9326)]);
                string recordId = string.Empty;
                string country = string.Empty;
                // The DAV.I(9347) column is read only when withImages is true, and a country
                // lookup happens only for a non-empty record id.
                if (withImages)
                {
                    recordId = ConvertHelper.ParseString(row[DAV.I(9347)]);
                    if (!string.IsNullOrEmpty(recordId))
                    {
                        country = GetCountry(recordId);
                    }
                }
                int kind = ConvertHelper.ParseInt(row[DAV.I(9382)]);
                // A row whose DAV.I(9391) column contains both markers becomes a web container
                // with EP false. It returns here, before the kind switch and before the later EP
                // and JU assignments.
                if (row[DAV.I(9391)] != DBNull.Value)
                {
                    string text = row[DAV.I(9391)].ToString();
                    if (text.Contains(DAV.I(9406)) && text.Contains(DAV.I(9415)))
                    {
                        container.GP = GetLabelKey(PVV.LabelKind.Web);
                        container.IB = MakeUniqueName(DAV.I(9432));
                        container.EP = false;
                        return container;
                    }
                }
                switch (kind)
                {
                    // Kind 0 is the system main container. Its fixed name is added to usedNames
                    // directly, so a later MakeUniqueName on the same name gets a numbered suffix.
                    case 0:
                        container.GP = GetLabelKey(PVV.LabelKind.Main);
                        container.YP = URP.System;
                        container.IB = DAV.I(7584);
                        usedNames.Add(container.IB);
                        break;
                    // Kind 1 prefers the looked-up country; otherwise the row's name plus the
                    // DAV.I(9449) suffix is made unique.
                    case 1:
                        container.GP = GetLabelKey(PVV.LabelKind.Address);
                        if (!string.IsNullOrEmpty(country))
                        {
                            container.IB = country;
                        }
                        else
                        {
                            container.IB = MakeUniqueName(name + DAV.I(9449));
                        }
                        break;
                    // Other kinds parse the label text. A country wins first, then a custom label
                    // found in the text; failing both, a unique name is built from the label key
                    // itself.
                    default:
                        string customLabel = string.Empty;
                        container.GP = GetLabelKey(ParseLabel(label, ref customLabel));
                        if (!string.IsNullOrEmpty(country))
                        {
                            container.IB = country;
                        }
                        else
                        {
                            container.IB = !string.IsNullOrEmpty(customLabel) ? customLabel : MakeUniqueName(container.GP);
                        }
                        break;
                }
                // EP is true only when the label key equals DAV.I(9468).
                container.EP = container.GP == DAV.I(9468);
                container.JU = recordId;
                return container;
            }

            /// <summary>
            /// Dispatches on the Major part of connection.I.I: 5 uses the legacy format, and 6 and
            /// 7 the modern one. Any other value gives Unknown with an empty custom label, which
            /// ReadContainers then files as custom.
            /// </summary>
            private PVV.LabelKind ParseLabel(string label, ref string customLabel)
            {
                switch (connection.I.I.Major)
                {
                    case 5:
                        return ParseLegacyLabel(label, ref customLabel);
                    case 6:
                    case 7:
                        return ParseModernLabel(label, ref customLabel);
                    default:
                        customLabel = string.Empty;
                        return PVV.LabelKind.Unknown;
                }
            }

            /// <summary>
            /// customLabel is reset to empty first, so it is non-empty only when a marked segment
            /// is found. A label containing DAV.I(9479) yields Mobile at once, with no further
            /// parsing.
            /// </summary>
            private PVV.LabelKind ParseModernLabel(string label, ref string customLabel)
            {
                PVV.LabelKind result = PVV.LabelKind.Unknown;
                customLabel = string.Empty;
                if (label.Contains(DAV.I(9479)))
                {
                    result = PVV.LabelKind.Mobile;
                }
                else
                {
                    // Segments are split on DAV.I(7474) with empty entries dropped; the marker
                    // search below runs only when the whole label contains DAV.I(9506).
                    string[] array = label.Split(new string[]
                    {
                        DAV.I(7474)
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (label.Contains(DAV.I(9506)))
                    {
                        string text = string.Empty;
                        string[] array2 = array;
                        for (int i = 0; i < array2.Length; i++)
                        {
                            string text2 = array2[i];
                            // The first segment that holds a marker with a closing DAV.I(685) far
                            // enough after it ends the loop. DAV.I(9523) is tested before
                            // DAV.I(9533) in each segment, and extraction starts 3 or 5 characters
                            // past the marker's index. Example: a marker at index 2 with the last
                            // closing at 10 and offset 3 gives Substring(5, 5), characters 5
                            // through 9.
                            if (text2.Contains(DAV.I(9523)))
                            {
                                int num = text2.IndexOf(DAV.I(9523));
                                int num2 = text2.LastIndexOf(DAV.I(685));
                                if (num + 3 < num2)
                                {
                                    text = text2.Substring(num + 3, num2 - num - 3);
                                    // The custom label is the whole segment with the marker
                                    // replaced by DAV.I(9530), not just the extracted text.
                                    customLabel = text2.Replace(DAV.I(9523), DAV.I(9530));
                                    break;
                                }
                            }
                            if (text2.Contains(DAV.I(9533)))
                            {
                                int num3 = text2.IndexOf(DAV.I(9533));
                                int num4 = text2.LastIndexOf(DAV.I(685));
                                if (num3 + 5 < num4)
                                {
                                    text = text2.Substring(num3 + 5, num4 - num3 - 5);
                                    customLabel = text2.Replace(DAV.I(9533), DAV.I(9530));
                                    break;
                                }
                            }
                        }
                        // Only Work or Home are detected from the extracted text, after lowering
                        // it, with Work tested first. Anything else stays Unknown, even though
                        // customLabel may already be set.
                        if (!string.IsNullOrEmpty(text))
                        {
                            if (text.ToLower().Contains(DAV.I(9544)))
                            {
                                result = PVV.LabelKind.Work;
                            }
                            else if (text.ToLower().Contains(DAV.I(9555)))
                            {
                                result = PVV.LabelKind.Home;
                            }
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Handles labels that start with DAV.I(9562) or DAV.I(9577); any other label returns
            /// Unknown with an empty custom label.
            /// </summary>
            private PVV.LabelKind ParseLegacyLabel(string label, ref string customLabel)
            {
                PVV.LabelKind result = PVV.LabelKind.Unknown;
                if (label.StartsWith(DAV.I(9562)) || label.StartsWith(DAV.I(9577)))
                {
                    // The label is cut at its first DAV.I(9530). The head keeps the prefix and any
                    // marker; the tail, up to its first DAV.I(7474), is split on dots, and a piece
                    // equal to DAV.I(9594) in lower case makes the result Mobile.
                    int num = label.IndexOf(DAV.I(9530));
                    string text = label.Substring(0, num);
                    string text2 = label.Substring(num + 1);
                    text2 = text2.Substring(0, text2.IndexOf(DAV.I(7474)));
                    string[] array = text2.Split(new char[]
                    {
                        '.'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    string[] array2 = array;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        string text3 = array2[i];
                        if (text3.ToLower() == DAV.I(9594))
                        {
                            result = PVV.LabelKind.Mobile;
                            break;
                        }
                    }
                    // Both start prefixes are removed from the head before the marker search. Here
                    // DAV.I(9533) is checked before DAV.I(9523), the reverse of the modern parser,
                    // and the text from the marker to the end is lowered for matching.
                    text = text.Replace(DAV.I(9562), string.Empty);
                    text = text.Replace(DAV.I(9577), string.Empty);
                    string text4 = string.Empty;
                    if (text.Contains(DAV.I(9533)))
                    {
                        text4 = text.Substring(text.IndexOf(DAV.I(9533))).ToLower();
                        customLabel = text.Replace(DAV.I(9533), DAV.I(9530));
                    }
                    else if (text.Contains(DAV.I(9523)))
                    {
                        text4 = text.Substring(text.IndexOf(DAV.I(9523))).ToLower();
                        customLabel = text.Replace(DAV.I(9523), DAV.I(9530));
                    }
                    else
                    {
                        customLabel = string.Empty;
                    }
                    // Mobile from the dotted tail takes priority. Otherwise Other, then Home, then
                    // Work are tested in that order, so text containing both the Other and the
                    // Home word gives Other.
                    if (!string.IsNullOrEmpty(text4) && result != PVV.LabelKind.Mobile)
                    {
                        if (text4.Contains(DAV.I(9607)))
                        {
                            result = PVV.LabelKind.Other;
                        }
                        else if (text4.Contains(DAV.I(9555)))
                        {
                            result = PVV.LabelKind.Home;
                        }
                        else if (text4.Contains(DAV.I(9544)))
                        {
                            result = PVV.LabelKind.Work;
                        }
                    }
                    return result;
                }
                customLabel = string.Empty;
                return PVV.LabelKind.Unknown;
            }

            /// <summary>
            /// Overload for callers that do not need the unwrapped raw text.
            /// </summary>
            private string NormalizeValue(string value)
            {
                string text;
                return NormalizeValue(value, out text);
            }

            /// <summary>
            /// For a value wrapped in DAV.I(9618) and DAV.I(9627), every occurrence of both markers
            /// is removed and the rest is parsed by VOV.Z. A nonzero result, or raw text equal to
            /// DAV.I(7883), returns the parsed number as a string; for example, a parse of 2
            /// returns "2". A zero parse of any other text returns the raw text and passes it to
            /// device.UT.JU.
            /// </summary>
            private string NormalizeValue(string value, out string raw)
            {
                string result = string.Empty;
                raw = string.Empty;
                if (value.StartsWith(DAV.I(9618)) && value.EndsWith(DAV.I(9627)))
                {
                    raw = value.Replace(DAV.I(9618), string.Empty);
                    raw = raw.Replace(DAV.I(9627), string.Empty);
                    QOV parsed = VOV.Z(raw);
                    if ((int)parsed != 0 || raw == DAV.I(7883))
                    {
                        result = ((int)parsed).ToString();
                    }
                    else
                    {
                        result = raw;
                        device.UT.JU(result);
                    }
                    return result;
                }
                // Unwrapped values are returned as they are, and empty ones are replaced by the
                // RCR.I default; in both cases the result is passed to device.UT.JU, so only the
                // numeric case above skips that call.
                if (string.IsNullOrEmpty(value))
                {
                    result = RCR.I(DAV.I(7894), DAV.I(7883));
                }
                else
                {
                    result = value;
                }
                device.UT.JU(result);
                return result;
            }

            /// <summary>
            /// Runs one MultiValues query per contact and kind, with the contact id NL and the
            /// kind's integer value as parameters. Phone, Url, Email and RelatedName rows each go
            /// into their own contact collection, with a key formatted from DAV.I(9695), the kind's
            /// enum number, the contact id and the row's DAV.I(9674) column.
            /// </summary>
            private void ReadMultiValues(YBV contact, PropertyKind kind)
            {
                try
                {
                    using (DataTable dataTable = addressBookDb.I(PVV.Queries.MultiValues, new SQLiteParameter[]
                    {
                        new SQLiteParameter(DAV.I(9636), contact.NL),
                        new SQLiteParameter(DAV.I(9655), (int)kind)
                    }))
                    {
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            YBV.QBV qBV = ReadMultiValue(dataRow);
                            int num = ConvertHelper.ParseInt(dataRow[DAV.I(9674)]);
                            if (kind == PVV.PropertyKind.Phone)
                            {
                                qBV.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9695), 3, contact.NL, num);
                                contact.OO.Add(qBV);
                            }
                            else if (kind == PVV.PropertyKind.Url)
                            {
                                qBV.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9695), 22, contact.NL, num);
                                contact.NO.Add(qBV);
                            }
                            else if (kind == PVV.PropertyKind.Email)
                            {
                                qBV.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9695), 4, contact.NL, num);
                                contact.VO.Add(qBV);
                            }
                            else if (kind == PVV.PropertyKind.RelatedName)
                            {
                                qBV.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9695), 23, contact.NL, num);
                                contact.JO.Add(qBV);
                            }
                            else if (kind == PVV.PropertyKind.Alias)
                            {
                                // Alias rows add no item; each non-empty KO is appended to
                                // contact.KV followed by DAV.I(7474).
                                if (!string.IsNullOrEmpty(qBV.KO))
                                {
                                    contact.KV = contact.KV + qBV.KO + DAV.I(7474);
                                }
                            }
                            else
                            {
                                // Any other kind throws on its first row. Like any row error, this
                                // is caught below and passed to JKN.I and ends the loop for this
                                // kind only, because ReadContact calls each kind separately.
                                throw new ArgumentException(kind.ToString() + DAV.I(9718));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(DAV.I(9759) + kind.ToString(), MKN.Error);
                    JKN.I(ex);
                }
            }

            /// <summary>
            /// Builds one item from the value and label columns, with NL taken from DAV.I(9826).
            /// The value passes through NormalizeValue, so a marker-wrapped value can come back as
            /// a number.
            /// </summary>
            private YBV.QBV ReadMultiValue(DataRow row)
            {
                string value = ConvertHelper.ParseString(row[DAV.I(9804)]);
                string label = ConvertHelper.ParseString(row[DAV.I(9815)]);
                string phoneNumber = this.NormalizeValue(value);
                return new YBV.QBV(phoneNumber, label)
                {
                    NL = ConvertHelper.ParseInt(row[DAV.I(9826)])
                };
            }

            /// <summary>
            /// Queries the kind 12 rows, the value of PropertyKind.Date, and skips rows whose
            /// DAV.I(9815) column is null. That column becomes a double and then a time through
            /// GYN.WL, and the DAV.I(9804) value becomes the entry's label after NormalizeValue.
            /// Keys use the DAV.I(9833) format with the contact id and the DAV.I(9674) column but
            /// no kind number. An error goes to JKN.I with MKN.Error and stops the remaining rows.
            /// </summary>
            private void ReadDates(YBV contact)
            {
                try
                {
                    using (DataTable dataTable = addressBookDb.I(PVV.Queries.MultiValues, new SQLiteParameter[]
                    {
                        new SQLiteParameter(DAV.I(9636), contact.NL),
                        new SQLiteParameter(DAV.I(9655), 12)
                    }))
                    {
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            if (dataRow[DAV.I(9815)] != DBNull.Value)
                            {
                                double num = Convert.ToDouble(dataRow[DAV.I(9815)]);
                                DateTime time = GYN.WL(num);
                                string value = ConvertHelper.ParseString(dataRow[DAV.I(9804)]);
                                int num2 = ConvertHelper.ParseInt(dataRow[DAV.I(9674)]);
                                string label = NormalizeValue(value);
                                YBV.XBV xBV = new YBV.XBV(label, time);
                                xBV.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9833), contact.NL, num2);
                                contact.MO.Add(xBV);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(DAV.I(9854), MKN.Error);
                    JKN.I(ex);
                }
            }

            /// <summary>
            /// Unlike the other helpers this one has no catch, so an error here escapes to
            /// GetContacts, whose catch ends the whole contact read. Each row's DAV.I(8924) value
            /// becomes a VBV entry in contact.BO, and AcceptChanges runs once after the loop.
            /// </summary>
            private void ReadPersonRecord(YBV contact)
            {
                using (DataTable dataTable = addressBookDb.I(PVV.Queries.PersonById, new SQLiteParameter[]
                {
                    new SQLiteParameter(DAV.I(9885), contact.NL)
                }))
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        int num = ConvertHelper.ParseInt(dataRow[DAV.I(8924)]);
                        YBV.VBV vBV = new YBV.VBV(contact)
                        {
                            EO = num
                        };
                        contact.BO.Add(vBV);
                    }
                }
                contact.BO.AcceptChanges();
            }

            /// <summary>
            /// Handles Address, InstantMessage and SocialProfile rows. Each main row triggers a
            /// second MultiValueEntries query keyed by that row's DAV.I(9826) id, and the returned
            /// key and value pairs fill the item's fields; keys that match none of the tested
            /// strings are ignored. As in ReadMultiValues, a throw on any row is passed to JKN.I
            /// and ends this kind only.
            /// </summary>
            private void ReadExtendedValues(YBV contact, PropertyKind kind)
            {
                try
                {
                    using (DataTable dataTable = addressBookDb.I(PVV.Queries.MultiValues, new SQLiteParameter[]
                    {
                        new SQLiteParameter(DAV.I(9636), contact.NL),
                        new SQLiteParameter(DAV.I(9655), (int)kind)
                    }))
                    {
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            string s = ConvertHelper.ParseString(dataRow[DAV.I(9804)]);
                            int num = ConvertHelper.ParseInt(dataRow[DAV.I(9826)]);
                            int num2 = ConvertHelper.ParseInt(dataRow[DAV.I(9674)]);
                            // Address keys use kind number 5 in the DAV.I(9695) format. The six
                            // tested keys each set one field, and a key that repeats keeps its
                            // last value.
                            if (kind == PVV.PropertyKind.Address)
                            {
                                string text = this.NormalizeValue(s);
                                YBV.PBV pBV = new YBV.PBV(text);
                                pBV.NL = num;
                                pBV.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9695), 5, contact.NL, num2);
                                using (DataTable dataTable2 = addressBookDb.I(PVV.Queries.MultiValueEntries, new SQLiteParameter[]
                                {
                                    new SQLiteParameter(DAV.I(9906), num)
                                }))
                                {
                                    foreach (DataRow dataRow2 in dataTable2.Rows)
                                    {
                                        string key = ConvertHelper.ParseString(dataRow2[DAV.I(9804)]);
                                        string value = ConvertHelper.ParseString(dataRow2[DAV.I(9815)]);
                                        if (key == DAV.I(9927))
                                        {
                                            pBV.BP = value;
                                        }
                                        else if (key == DAV.I(9936))
                                        {
                                            pBV.LP = value;
                                        }
                                        else if (key == DAV.I(9951))
                                        {
                                            pBV.VP = value;
                                        }
                                        else if (key == DAV.I(9964))
                                        {
                                            pBV.OP = value;
                                        }
                                        else if (key == DAV.I(9971))
                                        {
                                            pBV.WP = value;
                                        }
                                        else if (key == DAV.I(9982))
                                        {
                                            pBV.SP = value;
                                        }
                                    }
                                }
                                contact.SO.Add(pBV);
                            }
                            else if (kind == PVV.PropertyKind.InstantMessage)
                            {
                                string raw;
                                string text2 = this.NormalizeValue(s, out raw);
                                string label = ConvertHelper.ParseString(dataRow[DAV.I(9815)]);
                                YBV.OBV oBV2 = new YBV.OBV(text2, label);
                                oBV2.NL = num;
                                oBV2.QT.Z = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(9695), 13, contact.NL, num2);
                                using (DataTable dataTable3 = addressBookDb.I(PVV.Queries.MultiValueEntries, new SQLiteParameter[]
                                {
                                    new SQLiteParameter(DAV.I(9906), num)
                                }))
                                {
                                    foreach (DataRow dataRow3 in dataTable3.Rows)
                                    {
                                        string key2 = ConvertHelper.ParseString(dataRow3[DAV.I(9804)]);
                                        string value2 = ConvertHelper.ParseString(dataRow3[DAV.I(9815)]);
                                        if (key2 == DAV.I(10005))
                                        {
                                            oBV2.CO = value2;
                                        }
                                        else if (key2 == DAV.I(10020))
                                        {
                                            oBV2.KO = value2;
                                        }
                                    }
                                }
                                oBV2.JU(text2, oBV2.CO, oBV2.CO);
                                contact.PO.ListAdd(oBV2);
                                oBV2.DH();
                            }
                            else if (kind == PVV.PropertyKind.SocialProfile)
                            {
                                string text3 = this.NormalizeValue(s);
                                YBV.OBV oBV3 = new YBV.OBV(text3, string.Empty);
                                oBV3.NL = num;
                                using (DataTable dataTable4 = addressBookDb.I(PVV.Queries.MultiValueEntries, new SQLiteParameter[]
                                {
                                    new SQLiteParameter(DAV.I(9906), num)
                                }))
                                {
                                    foreach (DataRow dataRow4 in dataTable4.Rows)
                                    {
                                        string key3 = ConvertHelper.ParseString(dataRow4[DAV.I(9804)]);
                                        string value3 = ConvertHelper.ParseString(dataRow4[DAV.I(9815)]);
                                        if (key3 == DAV.I(10005))
                                        {
                                            oBV3.CO = value3;
                                        }
                                        else if (key3 == DAV.I(10037))
                                        {
                                            oBV3.KO = value3;
                                        }
                                        else if (key3 == DAV.I(10020))
                                        {
                                            oBV3.IB = value3;
                                        }
                                    }
                                }
                                contact.JU.ListAdd(oBV3);
                                oBV3.DH();
                            }
                            else
                            {
                                throw new ArgumentException(DAV.I(10044) + kind.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(DAV.I(10137), MKN.Error);
                    JKN.I(ex);
                }
            }

            /// <summary>
            /// Looks up an account value in the accounts database by contact id, first with the
            /// first-last query and, when that returns null, with the last-first query. A non-null
            /// result is stored as text in contact.EV.
            /// </summary>
            private void ReadAccount(YBV contact)
            {
                if (!accountsCorrupted)
                {
                    try
                    {
                        object obj = accountsDb.I(PVV.Queries.AccountByFirstLast, new SQLiteParameter[]
                        {
                            new SQLiteParameter(DAV.I(10170), contact.NL)
                        });
                        if (obj == null)
                        {
                            obj = accountsDb.I(PVV.Queries.AccountByLastFirst, new SQLiteParameter[]
                            {
                                new SQLiteParameter(DAV.I(10170), contact.NL)
                            });
                        }
                        if (obj != null)
                        {
                            contact.EV = ConvertHelper.ParseString(obj);
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                        {
                            this.accountsCorrupted = true;
                        }
                        JKN.I(ex);
                    }
                    catch (Exception ex2)
                    {
                        JKN.I(ex2);
                    }
                }
            }

            /// <summary>
            /// Builds one contact from its row and then fills its collections through per-contact
            /// queries. The contact id NL is parsed before any helper runs, because every helper
            /// query uses it. After the helpers, AcceptChanges is called on each collection and
            /// then DH on the contact.
            /// </summary>
            private YBV ReadContact(DataRow row)
            {
                ContactMatcher matcher = new ContactMatcher();
                matcher.Contact = new YBV(this.device);
                matcher.Contact.AU = ConvertHelper.ParseInt(row[DAV.I(10191)]);
                // The container is found by comparing each container's JU with the contact's AU.
                // Without a match, MV and JV keep their constructor values.
                KBV kBV = this.containers.Find(new Predicate<KBV>(matcher.Matches));
                if (kBV != null)
                {
                    matcher.Contact.MV = kBV.IB;
                    matcher.Contact.JV = kBV.GP;
                }
                // Both time columns are read as Int64, widened to double and converted by GYN.WL;
                // a null column gives DateTime.MinValue rather than an exception.
                matcher.Contact.FV = (row[DAV.I(10210)] != DBNull.Value) ? GYN.WL((double)Convert.ToInt64(row[DAV.I(10210)])) : DateTime.MinValue;
                matcher.Contact.HV = ConvertHelper.ParseString(row[DAV.I(10231)]);
                matcher.Contact.LO = ConvertHelper.ParseString(row[DAV.I(10240)]);
                matcher.Contact.AV = ConvertHelper.ParseString(row[DAV.I(10255)]);
                matcher.Contact.DO = ConvertHelper.ParseString(row[DAV.I(10266)]);
                matcher.Contact.NL = ConvertHelper.ParseInt(row[DAV.I(8924)]);
                matcher.Contact.TV = ConvertHelper.ParseString(row[DAV.I(10283)]);
                matcher.Contact.WO = ConvertHelper.ParseString(row[DAV.I(10296)]);
                matcher.Contact.BW = (row[DAV.I(10315)] != DBNull.Value) ? GYN.WL((double)Convert.ToInt64(row[DAV.I(10315)])) : DateTime.MinValue;
                matcher.Contact.CV = ConvertHelper.ParseString(row[DAV.I(10336)]);
                matcher.Contact.UV = ConvertHelper.ParseString(row[DAV.I(10349)]);
                // IO and RO receive their text through Z only when it is non-empty.
                string text = ConvertHelper.ParseString(row[DAV.I(10362)]);
                if (!string.IsNullOrEmpty(text))
                {
                    matcher.Contact.IO.Z(text);
                }
                string text2 = ConvertHelper.ParseString(row[DAV.I(10379)]);
                if (!string.IsNullOrEmpty(text2))
                {
                    matcher.Contact.RO.Z(text2);
                }
                // A non-null DAV.I(8167) column adds a date entry labelled "11" and sets
                // QT.birthday to the same time. ReadDates then adds the kind 12 rows after it.
                if (row[DAV.I(8167)] != DBNull.Value)
                {
                    double num = Convert.ToDouble(row[DAV.I(8167)]);
                    DateTime birthTime = GYN.WL(num);
                    int num2 = 11;
                    YBV.XBV xBV = new YBV.XBV(num2.ToString(), birthTime);
                    matcher.Contact.MO.ListAdd(xBV);
                    matcher.Contact.QT.birthday = birthTime;
                }
                ReadDates(matcher.Contact);
                string s = ConvertHelper.ParseString(row[DAV.I(10388)]);
                string value2 = ConvertHelper.ParseString(row[DAV.I(10395)]);
                string value3 = ConvertHelper.ParseString(row[DAV.I(10408)]);
                // One SBV is created when any of the three columns has text. Its main value is s,
                // and value3 and value2 go to DW and NP.
                if (!string.IsNullOrEmpty(s) || !string.IsNullOrEmpty(value2) || !string.IsNullOrEmpty(value3))
                {
                    YBV.SBV sBV = new YBV.SBV(RCR.I(DAV.I(7712), DAV.I(7703)), s, string.Empty);
                    sBV.DW = value3;
                    sBV.NP = value2;
                    matcher.Contact.XO.Add(sBV);
                }
                // The helper order only decides the order in which items are added. Each helper
                // catches its own errors except ReadPersonRecord.
                ReadMultiValues(matcher.Contact, PVV.PropertyKind.Phone);
                ReadMultiValues(matcher.Contact, PVV.PropertyKind.Email);
                ReadMultiValues(matcher.Contact, PVV.PropertyKind.Url);
                ReadMultiValues(matcher.Contact, PVV.PropertyKind.Alias);
                ReadMultiValues(matcher.Contact, PVV.PropertyKind.RelatedName);
                ReadPersonRecord(matcher.Contact);
                ReadExtendedValues(matcher.Contact, PVV.PropertyKind.Address);
                ReadExtendedValues(matcher.Contact, PVV.PropertyKind.InstantMessage);
                ReadExtendedValues(matcher.Contact, PVV.PropertyKind.SocialProfile);
                ReadAccount(matcher.Contact);
                // QT.Z is the contact id as text, which is only valid after NL has been parsed.
                matcher.Contact.QT.Z = matcher.Contact.NL.ToString();
                matcher.Contact.VO.AcceptChanges();
                matcher.Contact.OO.AcceptChanges();
                matcher.Contact.PO.AcceptChanges();
                matcher.Contact.JO.AcceptChanges();
                matcher.Contact.SO.AcceptChanges();
                matcher.Contact.XO.AcceptChanges();
                matcher.Contact.NO.AcceptChanges();
                matcher.Contact.IO.AcceptChanges();
                matcher.Contact.RO.AcceptChanges();
                matcher.Contact.MO.AcceptChanges();
                matcher.Contact.DH();
                return matcher.Contact;
            }

            /// <summary>
            /// Maps a LabelKind to an RCR.I key pair. Unknown and any unlisted value give the same
            /// pair that ReadContainers compares against to recognize custom containers.
            /// </summary>
            private string GetLabelKey(PVV.LabelKind kind)
            {
                switch (kind)
                {
                    case PVV.LabelKind.Home:
                        return RCR.I(DAV.I(10425), DAV.I(10454));
                    case PVV.LabelKind.Address:
                        return RCR.I(DAV.I(10461), DAV.I(10500));
                    case PVV.LabelKind.Work:
                        return RCR.I(DAV.I(10517), DAV.I(10550));
                    case PVV.LabelKind.Mobile:
                        return RCR.I(DAV.I(10561), DAV.I(10596));
                    case PVV.LabelKind.Unknown:
                        return RCR.I(DAV.I(8855), DAV.I(8888));
                    case PVV.LabelKind.Main:
                        return RCR.I(DAV.I(7595), DAV.I(7628));
                    case PVV.LabelKind.Other:
                        return RCR.I(DAV.I(10609), DAV.I(8298));
                    case PVV.LabelKind.Web:
                        return RCR.I(DAV.I(10642), DAV.I(9432));
                }
                return RCR.I(DAV.I(8855), DAV.I(8888));
            }

            /// <summary>
            /// Returns the name when it is not yet used; otherwise it appends DAV.I(10681) and the
            /// lowest free number from 1 upward. Whatever it returns is recorded in usedNames.
            /// Example: with the name and its "1" form both taken, the loop tries 1, then 2, and
            /// returns the "2" form.
            /// </summary>
            private string MakeUniqueName(string name)
            {
                if (!usedNames.Contains(name))
                {
                    usedNames.Add(name);
                    return name;
                }
                int num = 1;
                while (true)
                {
                    string text = name + DAV.I(10681) + num.ToString();
                    if (!usedNames.Contains(text))
                    {
                        usedNames.Add(text);
                        return text;
                    }
                    num++;
                }
            }

            /// <summary>
            /// Recognizes the main system container by its fixed name, URP.System and a JU of zero
            /// or more.
            /// </summary>
            private static bool IsDefaultContainer(KBV container)
            {
                return container.IB == DAV.I(7584) && container.YP == URP.System && container.JU >= 0;
            }

            /// <summary>
            /// Carries a group into the Predicate built in ReadGroup; Group must be set before Find
            /// calls Matches.
            /// </summary>
            private sealed class GroupMatcher
            {
                internal EBV Group;

                public GroupMatcher()
                {
                }

                internal bool Matches(KBV container)
                {
                    return container.JU == this.Group.JU;
                }
            }

            /// <summary>
            /// Carries a contact into the Predicate built in ReadContact, matching a container's JU
            /// against the contact's AU; Contact must be set and AU parsed before Find runs.
            /// </summary>
            private sealed class ContactMatcher
            {
                internal YBV Contact;

                public ContactMatcher()
                {
                }

                internal bool Matches(KBV container)
                {
                    return container.JU == this.Contact.AU;
                }
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so each base string must stay declared above
        /// the fields that append to it. If a base were moved below them, it would still be null
        /// and the derived query would be only its suffix. Containers and ImageContainers share the
        /// suffixes DAV.I(12869), DAV.I(12896) and DAV.I(12925) for Tertiary, Secondary and
        /// Primary.
        /// </summary>
        private static class Queries
        {
            public static string ContactsPrimary = DAV.I(10753);
            /// <summary>
            /// Contacts and groups both append DAV.I(12280) for Tertiary, but their Secondary
            /// suffixes differ: DAV.I(12243) for contacts and DAV.I(14208) for groups.
            /// </summary>
            public static string ContactsSecondary = ContactsPrimary + DAV.I(12243);
            public static string ContactsTertiary = ContactsPrimary + DAV.I(12280);
            private static string ContainersBase = DAV.I(12315);
            public static string ContainersTertiary = ContainersBase + DAV.I(12869);
            public static string ContainersSecondary = ContainersBase + DAV.I(12896);
            public static string ContainersPrimary = ContainersBase + DAV.I(12925);
            private static string ImageContainersBase = DAV.I(12978);
            public static string ImageContainersTertiary = ImageContainersBase + DAV.I(12869);
            public static string ImageContainersSecondary = ImageContainersBase + DAV.I(12896);
            public static string ImageContainersPrimary = ImageContainersBase + DAV.I(12925);
            public static string GroupsPrimary = DAV.I(13746);
            public static string GroupsTertiary = GroupsPrimary + DAV.I(12280);
            public static string GroupsSecondary = GroupsPrimary + DAV.I(14208);
            public static string GroupMembers = DAV.I(14243);
            public static string PersonById = DAV.I(14383);
            public static string MultiValues = DAV.I(14535);
            /// <summary>
            /// MultiValueEntries is this base plus DAV.I(15183); both address and messaging lookups
            /// run the combined text with the parent row id as parameter.
            /// </summary>
            public static string MultiValueEntriesBase = DAV.I(14943);
            public static string MultiValueEntries = MultiValueEntriesBase + DAV.I(15183);
            public static string AccountByFirstLast = DAV.I(15246);
            public static string AccountByLastFirst = DAV.I(15371);
        }

        /// <summary>
        /// Kinds a container label can resolve to; GetLabelKey turns each one into a display key.
        /// </summary>
        private enum LabelKind
        {
            Main = 0,
            Mobile = 1,
            Web = 2,
            Address = 3,
            Work = 4,
            Other = 5,
            Home = 6,
            Unknown = 7
        }

        public enum QVV
        {
            I,
            Z,
            DL
        }

        /// <summary>
        /// The integer values are passed to the MultiValues query as the kind parameter, so they
        /// are the numbers the rows are filtered on. ReadMultiValues, ReadExtendedValues and
        /// ReadDates repeat several of them as literals.
        /// </summary>
        private enum PropertyKind
        {
            Phone = 3,
            Email = 4,
            Address = 5,
            Date = 12,
            InstantMessage = 13,
            Alias = 16,
            Url = 22,
            RelatedName = 23,
            SocialProfile = 46,
            None = -1
        }

        /// <summary>
        /// Public string constants for contact field keys: username, service and url, plus the
        /// address parts country, street, ZIP, state, city and country code.
        /// </summary>
        public static class WVV
        {
            public const string I = "username";
            public const string Z = "service";
            public const string DL = "url";
            public const string LL = "Country";
            public const string WL = "Street";
            public const string QL = "ZIP";
            public const string BL = "State";
            public const string VL = "City";
            public const string OL = "CountryCode";
        }
    }
}
