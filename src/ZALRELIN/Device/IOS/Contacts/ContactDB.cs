/*
 * Reads accounts, groups and contacts out of the device's contact databases and turns them into
 * ContactAccount, ContactGroup and Contact objects. A ZALRELIN.Device.Base.ContactDB opened on
 * three database paths does the reading, and this class maps its rows. Each contact's and group's
 * account is resolved by store id against allAccounts, which GetContacts and SelectGroups fill on
 * first use through SelectAccounts. An account's type and name come from the row's sync tag, type
 * number and identifier string; the identifier is parsed by a routine chosen from the device's
 * major version. Names made up for accounts are kept unique within one SelectAccounts pass through
 * accountNameList.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using WUL.Localization;

namespace ZALRELIN.Device.IOS.Contacts
{
    class ContactDB : IDisposable
    {
        private ZALRELIN.Device.Base.ContactDB contactDB;

        private ContactManager manager;
        /// <summary>
        /// Filled once, by the first GetContacts or SelectGroups call, and read by ConvertToContact
        /// and ConvertToGroup; later calls reuse it as it is.
        /// </summary>
        private List<ContactAccount> allAccounts;
        /// <summary>
        /// Names handed out in the current SelectAccounts pass; GetAccountName checks it to add
        /// suffixes, and it is cleared when a pass starts.
        /// </summary>
        private List<string> accountNameList;
        /// <summary>
        /// Number of Other Account entries sitting at the end of the list being built, so new
        /// accounts can be inserted just before them.
        /// </summary>
        private int otherAccountCount = 0;
        /// <summary>
        /// Device product version; its major part picks the identifier parser in CutIdentifierStr.
        /// </summary>
        private Version version;

        public ContactDB(LoadContactDBTask task, ContactManager manager, AMDevice device)
        {
            this.manager = manager;
            accountNameList = new List<string>();
            version = device.Info.ProductVersion;
            // The task supplies the account, address and address image database paths, and the
            // device version is passed to the reader as well.
            contactDB = new ZALRELIN.Device.Base.ContactDB(task.AccountDBPath, task.AddressDBPath, task.AddressImageDBPath, version);
        }

        public void Dispose()
        {
            contactDB.Dispose();
        }

        /// <summary>
        /// Each contact adds weight / count to the parent task's progress, so the whole call adds
        /// about weight: with weight 30 and 300 contacts, each step adds 0.1. Any exception is
        /// logged, and the contacts converted up to that point are returned.
        /// </summary>
        public List<Contact> GetContacts(AsyncTask parentTask, SelectDataKind kind, double weight)
        {
            List<Contact> list = new List<Contact>();
            try
            {
                // ConvertToContact looks up accounts in allAccounts, so it must be filled before
                // the first row is converted.
                if (allAccounts == null)
                {
                    allAccounts = SelectAccounts(SelectDataKind.All);
                }
                int count = contactDB.GetContactCount(kind);
                foreach (DBContactItem contactItem in contactDB.GetContacts(kind))
                {
                    Contact contact = ConvertToContact(contactItem);
                    list.Add(contact);
                    contact.AcceptChanges();
                    parentTask.OnProgressIncrementWeight(weight / count);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Get Contacts: ", ex);
            }
            return list;
        }

        /// <summary>
        /// Keeps every Other Account entry at the end of the list in the order read, and inserts
        /// all other accounts before them, also in the order read. Example: with [A, O1] and
        /// otherAccountCount 1, a new account B goes in at index 2 - 1 = 1, giving [A, B, O1].
        /// Errors are logged and the accounts gathered so far are returned.
        /// </summary>
        public List<ContactAccount> SelectAccounts(SelectDataKind kind)
        {
            // Resetting both here makes generated names and the insert position start fresh on
            // each call.
            accountNameList.Clear();
            otherAccountCount = 0;
            List<ContactAccount> list = new List<ContactAccount>();
            try
            {
                foreach (DBContactAccount row in contactDB.GetAccounts(kind))
                {
                    ContactAccount item = ConvertToAccount(row);
                    // Compared by text: AccountType.Other and any unmapped type both come from the
                    // same ML.GetText call in GetAccountType.
                    if (item.Type == ML.GetText("INF_OtherAccount", "Other Account"))
                    {
                        list.Add(item);
                        otherAccountCount++;
                    }
                    else
                    {
                        bool exists = false;
                        // A phone account with id 0 named "Local" is dropped when a phone account
                        // named "Local" with a non-negative id is already listed. ConvertToAccount
                        // gives that name to every row of type 0.
                        if (item.Kind == AccountKind.Phone && item.ID == 0 && item.Name == "Local")
                        {
                            exists = list.Find(p => (p.Name == "Local" && p.Kind == AccountKind.Phone && p.ID >= 0)) != null;
                        }
                        if (!exists)
                        {
                            list.Insert(list.Count - otherAccountCount, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return list;
        }

        /// <summary>
        /// Needs allAccounts for ConvertToGroup's account lookup, so it fills it the same way
        /// GetContacts does. Errors are logged and the groups read so far are returned.
        /// </summary>
        public List<ContactGroup> SelectGroups(SelectDataKind kind)
        {
            List<ContactGroup> list = new List<ContactGroup>();
            try
            {
                if (allAccounts == null)
                {
                    allAccounts = SelectAccounts(SelectDataKind.All);
                }
                foreach (DBContactGroupItem contactGroup in contactDB.GetGroups(kind))
                {
                    ContactGroup item = ConvertToGroup(contactGroup);
                    list.Add(item);
                    item.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return list;
        }

        /// <summary>
        /// The group's account is found by StoreID; with no match, AccountName and AccountType stay
        /// unset. MemberCount is taken from the row's member list, which is also assigned to the
        /// record's members.
        /// </summary>
        private ContactGroup ConvertToGroup(DBContactGroupItem row)
        {
            ContactGroup item = new ContactGroup(manager, row.Name);
            item.Id = row.Id;
            item.Record.Key = row.Key;
            item.AccountId = row.StoreID;
            item.StoreType = row.storeType;

            ContactAccount account = allAccounts.Find(a => { return a.ID == item.AccountId; });
            if (account != null)
            {
                item.AccountName = account.Name;
                item.AccountType = account.Type;
            }

            item.Record.members = row.members;
            item.MemberCount = row.members.Count;
            item.AcceptChanges();

            return item;
        }

        /// <summary>
        /// Works out kind, type text and name for one account row. A sync tag containing both
        /// "http" and "facebook" wins over everything and returns at once, with CanAdd false and
        /// Kind left as ICloud. Otherwise, type 0 becomes a Phone account named "Local" and type 1
        /// an Exchange account. Any other type is classified from the identifier string.
        /// </summary>
        private ContactAccount ConvertToAccount(DBContactAccount row)
        {
            ContactAccount account = new ContactAccount();
            account.Kind = AccountKind.ICloud;
            account.ID = row.Id;
            string accountDescription = row.Name;
            string exIdentify = row.exIdentify;
            string uuid = string.Empty;
            string accountName = row.AccountName;
            int type = row.Type;
            string syncTag = row.syncTag;
            if ((syncTag != null) && syncTag.Contains("http") && syncTag.Contains("facebook"))
            {
                account.Type = GetAccountType(AccountType.Facebook);
                // GetAccountName adds a suffix if "Facebook" was already handed out in this pass,
                // so a second such row is named "Facebook_1".
                account.Name = GetAccountName("Facebook");
                account.CanAdd = false;
                return account;
            }
            switch (type)
            {
                case 0:
                    account.Type = GetAccountType(AccountType.Phone);
                    account.Kind = AccountKind.Phone;
                    account.Name = "Local";
                    // Added straight to accountNameList without a suffix, so every type 0 row is
                    // named "Local"; SelectAccounts decides which of them to keep.
                    accountNameList.Add(account.Name);
                    break;

                case 1:
                    account.Type = GetAccountType(AccountType.Exchange);
                    if (!string.IsNullOrEmpty(accountName))
                    {
                        account.Name = accountName;
                    }
                    else
                    {
                        // Without an account name, the description gets "_Exchange" appended and
                        // is made unique. For example, "Work_Exchange" is followed by
                        // "Work_Exchange_1" for a second row with the same description.
                        account.Name = GetAccountName(accountDescription + "_Exchange");
                    }
                    break;

                default:
                    {
                        string email = string.Empty;
                        // The parser also fills email. The name then prefers the row's account
                        // name, then that email, then the type text made unique, e.g. "Other
                        // Account", then "Other Account_1".
                        account.Type = GetAccountType(CutIdentifierStr(exIdentify, ref email));
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            account.Name = accountName;
                        }
                        else if (!string.IsNullOrEmpty(email))
                        {
                            account.Name = email;
                        }
                        else
                        {
                            account.Name = GetAccountName(account.Type);
                        }
                    }
                    break;
            }
            // Only accounts whose type text is the localized Phone type text may take new
            // contacts.
            account.CanAdd = account.Type == GetAccountType(AccountType.Phone) ? true : false;
            account.UUID = uuid;
            return account;
        }

        /// <summary>
        /// Major version 5 uses the parser that splits a URL at "@", and 6 and 7 use the
        /// path-segment parser. Any other version gives Other with an empty email, without looking
        /// at the identifier.
        /// </summary>
        private ContactDB.AccountType CutIdentifierStr(string identifier, ref string email)
        {
            switch (version.Major)
            {
                case 5: return CutIdentifierStr5x(identifier, ref email);
                case 6:
                case 7: return CutIdentifierStr6x(identifier, ref email);
                default: 
                    email = string.Empty; 
                    return AccountType.Other;
            }
        }

        /// <summary>
        /// Returns iCloud at once for any identifier containing "/carddavhome/". For a "carddav/"
        /// identifier, it looks for the first "/"-separated segment holding a "%40" or "%2540"
        /// marker with text before the segment's last ".". It takes that text as the provider part,
        /// and the segment with the marker replaced by "@" as email. Example: in segment
        /// "x%40aol.y" the marker is at 1 and the last "." at 7, so Substring(4, 3) gives "aol" and
        /// the type becomes Aol. A provider part containing "gmail" is checked before "aol";
        /// anything else stays Other.
        /// </summary>
        private ContactDB.AccountType CutIdentifierStr6x(string identifier, ref string email)
        {
            AccountType type = AccountType.Other;
            email = string.Empty;
            if (identifier.Contains("/carddavhome/"))
            {
                type = AccountType.iCloud;
                return type;
            }
            // RemoveEmptyEntries drops the empty pieces that "//" and a trailing "/" would
            // otherwise leave.
            string[] subStrs = identifier.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (identifier.Contains("carddav/"))
            {
                string gmailstr1 = string.Empty;
                foreach (string sub in subStrs)
                {
                    if (sub.Contains("%40"))
                    {
                        int index1 = sub.IndexOf("%40");
                        int index2 = sub.LastIndexOf(".");
                        // The provider part must be at least one character long. For "x%40.y", the
                        // marker ends at 4 and the "." is at 4, so this test fails. A segment with
                        // no "." at all, where LastIndexOf gives -1, fails too. The "%2540" test
                        // then still runs on the same segment.
                        if ((index1 + 3) < index2)
                        {
                            gmailstr1 = sub.Substring(index1 + 3, index2 - index1 - 3);
                            email = sub.Replace("%40", "@");
                            break;
                        }
                    }
                    if (sub.Contains("%2540"))
                    {
                        int index3 = sub.IndexOf("%2540");
                        int index4 = sub.LastIndexOf(".");
                        if ((index3 + 5) < index4)
                        {
                            gmailstr1 = sub.Substring(index3 + 5, index4 - index3 - 5);
                            email = sub.Replace("%2540", "@");
                            break;
                        }
                    }
                }
                // ToLower makes the match case-insensitive, so "GMail" also counts as Google.
                if (!string.IsNullOrEmpty(gmailstr1))
                {
                    if (gmailstr1.ToLower().Contains("gmail"))
                    {
                        type = AccountType.Google;
                    }
                    else if (gmailstr1.ToLower().Contains("aol"))
                    {
                        type = AccountType.Aol;
                    }
                }
            }

            return type;
        }

        private ContactDB.AccountType CutIdentifierStr5x(string identifier, ref string email)
        {
            AccountType type = AccountType.Other;
            if (identifier.StartsWith("http://") || identifier.StartsWith("https://"))
            {
                // An identifier with no "@" is reported as Other; a host with no "/" is taken
                // whole.
                int index = identifier.IndexOf("@");
                if (index < 0)
                {
                    email = string.Empty;
                    return AccountType.Other;
                }
                // The identifier is split at its first "@". The part after it, cut at its first
                // "/", is the host; the part before it, with the scheme removed below, is the user
                // text.
                string left = identifier.Substring(0, index);
                string right = identifier.Substring(index + 1);
                int slashIndex = right.IndexOf("/");
                if (slashIndex >= 0)
                {
                    right = right.Substring(0, slashIndex);
                }
                string[] ss = right.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // Any dot-separated host label equal to "icloud", in any case, marks the account
                // as iCloud, and that result is kept whatever the user text contains.
                foreach (string str in ss)
                {
                    if (str.ToLower() == "icloud")
                    {
                        type = AccountType.iCloud;
                        break;
                    }
                }
                left = left.Replace("http://", null);
                left = left.Replace("https://", null);
                string gmailstr1 = string.Empty;

                // Here "%2540" is tried before "%40". The provider text runs from the marker to
                // the end of the user text, lowercased, and email is the user text with the marker
                // replaced by "@". Example: user text "x%40yahoo.y" gives provider text
                // "%40yahoo.y" and, with no icloud host label, type Yahoo.
                if (left.Contains("%2540"))
                {
                    gmailstr1 = left.Substring(left.IndexOf("%2540")).ToLower();
                    email = left.Replace("%2540", "@");
                }
                else if (left.Contains("%40"))
                {
                    gmailstr1 = left.Substring(left.IndexOf("%40")).ToLower();
                    email = left.Replace("%40", "@");
                }
                else
                {
                    email = string.Empty;
                }

                // Checked in the order yahoo, aol, gmail, so provider text containing more than
                // one of them takes the first match.
                if (!string.IsNullOrEmpty(gmailstr1) && type != AccountType.iCloud)
                {
                    if (gmailstr1.Contains("yahoo"))
                    {
                        type = AccountType.Yahoo;
                    }
                    else if (gmailstr1.Contains("aol"))
                    {
                        type = AccountType.Aol;
                    }
                    else if (gmailstr1.Contains("gmail"))
                    {
                        type = AccountType.Google;
                    }
                }
                return type;
            }
            email = string.Empty;
            return AccountType.Other;
        }

        /// <summary>
        /// Adds each row of one property kind to the matching contact list. Ringtone values are not
        /// listed but appended to RingTone with a trailing "/": values "a" and "b" on an empty
        /// RingTone give "a/b/". An unsupported kind throws on its first row. That and any other
        /// exception are logged here, ending only this kind's rows.
        /// </summary>
        private void SetNormalProperties(Contact contact, DBContactItem contactItem, PropertyKind kind)
        {
            try
            {
                foreach (DBContactNormalPropertyItem item in contactDB.GetNormalProperties(contactItem, kind))
                {
                    Contact.NormalProperty normalItem = ConvertToNormalItem(item);
                    switch (kind)
                    {
                        case (PropertyKind.WebsiteAddress):
                            contact.Websites.Add(normalItem);
                            break;

                        case (PropertyKind.Email):
                            contact.Emails.Add(normalItem);
                            break;

                        case (PropertyKind.PhoneNumber):
                            contact.PhoneNumbers.Add(normalItem);
                            break;

                        case (PropertyKind.PhoneRingtone):
                            if (!string.IsNullOrEmpty(item.Value))
                            {
                                contact.RingTone = contact.RingTone + item.Value + "/";
                            }
                            break;

                        case (PropertyKind.RelatedName):
                            contact.RelatedNames.Add(normalItem);                            
                            break;

                        default:
                            throw new ArgumentException(kind.ToString() + ":SetNormalProperties");
                    }
                    normalItem.AcceptChanges();
                }                
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SetNormalProperties:--" + kind.ToString(), LogLevel.Trace);
                Loger.Write(ex);
            }
        }

        /// <summary>
        /// Carries the row's Key and UID over to the item's record as Key and Id.
        /// </summary>
        private Contact.NormalProperty ConvertToNormalItem(DBContactNormalPropertyItem row)
        {
            Contact.NormalProperty item = new Contact.NormalProperty(row.Name, row.Value);
            item.Record.Key = row.Key;
            item.Record.Id = row.UID;

            return item;
        }

        /// <summary>
        /// Adds the contact's extra dates, each converted with DateTimeUtils.DateTimeFrom2001 as
        /// UTC. Rows whose value is 0 are skipped, the same 0-means-none rule used for the
        /// birthday. Errors are logged and stop only these dates.
        /// </summary>
        private void SetContactDates(Contact contact, DBContactItem row)
        {
            try
            {
                foreach (DBContactDatePropertyItem item in contactDB.GetDateProperties(row, PropertyKind.ContactDate))
                {
                    if (item.Value == 0)
                    {
                        continue;
                    }

                    Contact.DateProperty dateItem = new Contact.DateProperty(item.Name, DateTimeUtils.DateTimeFrom2001(item.Value, DateTimeKind.Utc));
                    dateItem.Record.Key = item.Key;
                    dateItem.Record.Id = item.UID;
                    contact.Dates.Add(dateItem);
                    dateItem.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SetContactDates", LogLevel.Trace);
                Loger.Write(ex);
            }
        }

        /// <summary>
        /// Adds one group entry per group the contact belongs to, holding only the group id. It has
        /// no handler of its own: an exception here passes through ConvertToContact to GetContacts,
        /// which logs it and returns the contacts read before it.
        /// </summary>
        private void GetGroupsBymemId(Contact contact, DBContactItem row)
        {
            foreach (DBContactGroupPropertyItem item in contactDB.GetGroupProperties(row))
            {
                Contact.GroupProperty groupItem = new Contact.GroupProperty(contact);
                groupItem.GroupId = item.Id;
                contact.Groups.Add(groupItem);
                groupItem.AcceptChanges();
            }
        }

        /// <summary>
        /// Copies every address part field by field; errors are logged and stop only the address
        /// rows.
        /// </summary>
        private void SetAddresses(Contact contact, DBContactItem contactItem)
        {
            try
            {
                foreach (DBContactAddressPropertyItem item in contactDB.GetAddressProperties(contactItem, PropertyKind.Address))
                {
                    Contact.AddressProperty addressItem = new Contact.AddressProperty(item.Name);
                    addressItem.Record.Key = item.Key;
                    addressItem.Record.Id = item.UID;
                    addressItem.Country = item.Country;
                    addressItem.Province = item.Province;
                    addressItem.City = item.City;
                    addressItem.SubLocality = item.SubLocality;
                    addressItem.Street = item.Street;
                    addressItem.Address = item.Address;
                    addressItem.PostalCode = item.PostalCode;
                    addressItem.POBox = item.POBox;
                    addressItem.ExtendedData = item.ExtendedData;
                    addressItem.CountryCode = item.CountryCode;
                    contact.Addresses.Add(addressItem);
                    addressItem.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SelectAddresses:", LogLevel.Trace);
                Loger.Write(ex);
            }
        }

        /// <summary>
        /// Instant message rows go to IMAddresses and social profile rows to SocialProfiles; for
        /// any other kind, the items are built and then dropped. Errors are logged and stop only
        /// this kind.
        /// </summary>
        private void SetIMProperties(Contact contact, DBContactItem row, PropertyKind kind)
        {
            try
            {
                foreach (DBContactIMPropertyItem item in contactDB.GetIMProperties(row, kind))
                {
                    Contact.IMAddressProperty imAddressItem = new Contact.IMAddressProperty(item.Name, item.Value);
                    imAddressItem.Record.Key = item.Key;
                    imAddressItem.Record.Id = item.UID;
                    switch (kind)
                    {
                        case (PropertyKind.InstantMessage):
                            contact.IMAddresses.ListAdd(imAddressItem);
                            imAddressItem.AcceptChanges();
                            break;

                        case (PropertyKind.SocialProfile):
                            contact.SocialProfiles.ListAdd(imAddressItem);
                            imAddressItem.AcceptChanges();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Select IM Addresss:", LogLevel.Trace);
                Loger.Write(ex);
            }
        }

        /// <summary>
        /// Builds a full Contact from one row in this order: account lookup by store id, name and
        /// time fields, birthday, extra dates, organization, then the per-kind property lists,
        /// groups, addresses and picture. Each kind is read separately, so a logged failure in one
        /// leaves the others filled. Every list's AcceptChanges runs before the contact's own.
        /// </summary>
        private Contact ConvertToContact(DBContactItem row)
        {
            Contact contact = new Contact(manager);
            contact.Id = row.Id;
            contact.Guid = row.guid;
            contact.Record.Key = row.Key;
            contact.AccountId = row.storeId;
            contact.StoreType = row.storeType;
            ContactAccount account = allAccounts.Find((i) => { return i.ID == contact.AccountId; });
            if (account != null)
            {
                contact.AccountName = account.Name;
                contact.AccountType = account.Type;
            }

            contact.CreateTime = DateTimeUtils.DateTimeFrom2001(row.createTime, DateTimeKind.Utc);
            contact.FamilyName = row.Last;
            contact.FamilyPronunciation = row.LastPro;
            contact.GivenName = row.First;
            contact.GivenPronunciation = row.FirstPro;
            contact.MiddleName = row.Middle;
            contact.MiddlePronunciation = row.MiddlePro;
            contact.ModifiedTime = DateTimeUtils.DateTimeFrom2001(row.modifyTime, DateTimeKind.Utc);
            contact.Prefix = row.Prefix;
            contact.Suffix = row.Suffix;
            contact.MaidenName = row.Maiden;
            // Nickname and note are added to their lists only when non-empty, but they are copied
            // to the record below in any case.
            string nickName = row.Nickname;
            if (!string.IsNullOrEmpty(nickName))
            {
                contact.NickNames.Add(nickName);
            }

            string note = row.note;
            if (!string.IsNullOrEmpty(note))
            {
                contact.Notes.Add(note);
            }

            // A birthday of 0 means none. Otherwise the date is stored on the record and also
            // added to Dates under the name "11". A failed conversion is logged, and the contact
            // is kept without it.
            double birthday = (double)row.Birthday;
            if (birthday != 0)
            {
                try
                {
                    DateTime birthdayValue = DateTimeUtils.DateTimeFrom2001(birthday, DateTimeKind.Utc);
                    contact.Record.birthday = birthdayValue;
                    Contact.DateProperty birthdayProperty = new Contact.DateProperty(11.ToString(), birthdayValue);
                    contact.Dates.ListAdd(birthdayProperty);
                    birthdayProperty.AcceptChanges();
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("{0} to Birthday failed: ", birthday), ex);
                }
            }

            SetContactDates(contact, row);

            string organizationName = row.org;
            string department = row.depart;
            string jobTitle = row.JobTitle;
            // One organization entry is made when any of company, department or job title is
            // present; its label is the text ML.GetText returns for "INF_Work".
            if(!string.IsNullOrEmpty(organizationName) || !string.IsNullOrEmpty(department) || !string.IsNullOrEmpty(jobTitle))
            {
                Contact.OrganizationProperty organizationProperty = new Contact.OrganizationProperty(ML.GetText("INF_Work", "Work"),
                    organizationName, string.Empty);
                organizationProperty.Title = jobTitle;
                organizationProperty.Department = department;
                contact.Organizations.Add(organizationProperty);
                organizationProperty.AcceptChanges();
            }
            // The record holds these columns too, as a record loaded through sync does, so a save
            // that leaves their lists alone still sends them.
            contact.Record.nickname = nickName;
            contact.Record.notes = note;
            contact.Record.companyname = organizationName;
            contact.Record.department = department;
            contact.Record.jobtitle = jobTitle;

            SetNormalProperties(contact, row, PropertyKind.PhoneNumber);

            SetNormalProperties(contact, row, PropertyKind.Email);

            SetNormalProperties(contact, row, PropertyKind.WebsiteAddress);

            SetNormalProperties(contact, row, PropertyKind.PhoneRingtone);

            SetNormalProperties(contact, row, PropertyKind.RelatedName);                                             

            GetGroupsBymemId(contact, row);

            SetAddresses(contact, row);

            SetIMProperties(contact, row, PropertyKind.InstantMessage);

            SetIMProperties(contact, row, PropertyKind.SocialProfile);
        

            contact.PictureData = row.PictureData;

            contact.Emails.AcceptChanges();
            contact.PhoneNumbers.AcceptChanges();
            contact.IMAddresses.AcceptChanges();
            contact.Sips.AcceptChanges();
            contact.Addresses.AcceptChanges();
            contact.Organizations.AcceptChanges();
            contact.Websites.AcceptChanges();
            contact.NickNames.AcceptChanges();
            contact.Notes.AcceptChanges();
            contact.Dates.AcceptChanges();
            contact.RelatedNames.AcceptChanges();
            contact.SocialProfiles.AcceptChanges();

            contact.AcceptChanges();

            return contact;
        }

        /// <summary>
        /// Maps an account type to the text ML.GetText returns for a per-type key. Other and any
        /// unlisted value use the same key, "INF_OtherAccount", which SelectAccounts compares
        /// against to spot other accounts.
        /// </summary>
        private string GetAccountType(AccountType type)
        {
            switch (type)
            {
                case ContactDB.AccountType.Aol:
                    return ML.GetText("INF_AOLAccount", "Aol");

                case ContactDB.AccountType.Exchange:
                    return ML.GetText("INF_ExchangeAccount", "Exchange");

                case ContactDB.AccountType.Google:
                    return ML.GetText("INF_GmailAccount", "Gmail");

                case ContactDB.AccountType.iCloud:
                    return ML.GetText("INF_iCloudAccount", "iCloud");

                case ContactDB.AccountType.Other:
                    return ML.GetText("INF_OtherAccount", "Other Account");

                case ContactDB.AccountType.Phone:
                    return ML.GetText("INF_PhoneAccount", "iDevice");

                case ContactDB.AccountType.Yahoo:
                    return ML.GetText("INF_YahooAccount", "Yahoo");

                case ContactDB.AccountType.Facebook:
                    return ML.GetText("INF_FacebookAccount", "Facebook");

                default:
                    return ML.GetText("INF_OtherAccount", "Other Account");
            }
        }

        /// <summary>
        /// Returns str if it has not yet been handed out in this pass; otherwise it returns the
        /// first free str_1, str_2, and so on. The result is recorded. Example: after "Gmail" and
        /// "Gmail_1", a third call gives "Gmail_2". The loop ends because accountNameList is
        /// finite.
        /// </summary>
        private string GetAccountName(string str)
        {
            if (!accountNameList.Contains(str))
            {
                accountNameList.Add(str);
                return str;
            }
            int i = 1;
            while (true)
            {
                string item = str + "_" + i.ToString();
                if (!accountNameList.Contains(item))
                {
                    accountNameList.Add(item);
                    return item;
                }
                i++;
            }
        }

        private enum AccountType
        {
            Phone = 0,
            iCloud = 1,
            Facebook = 2,
            Exchange = 3,
            Google = 4,
            Yahoo = 5,
            Aol = 6,
            Other = 7,
        }
    }
}
