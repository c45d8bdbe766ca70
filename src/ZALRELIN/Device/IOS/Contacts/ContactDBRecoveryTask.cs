/*
 * Recovers contact rows from the address book database in the folder of the given path and appends
 * the rows not already present to the owner's contact list. OnWork holds the device communication
 * lock while IOSDBRecover.Scan walks that folder in deleted-only mode, calling OnContactCallback
 * for each row it yields. The callback filters each row through Contains, turns the rest into a
 * ContactRecord with typed properties, and adds the built Contact to owner.Contacts. The same list
 * is read for the duplicate check and written with new entries.
 */
using System;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Device.IOS.Contacts
{
    /// <summary>
    /// Contact database recovery task.
    /// </summary>
    internal sealed class ContactDBRecoveryTask : AsyncTask
    {
        #region -- Fields --
        
        /// <summary>
        /// Supplies the device to lock and the contact list that is both checked and filled.
        /// </summary>
        private ContactManager owner;
        /// <summary>
        /// Only the directory part of this path is used, because Scan receives the folder, not the
        /// file.
        /// </summary>
        private string contactDBPath;
        
        #endregion
        
        #region -- Constructor --
        
        public ContactDBRecoveryTask(ContactManager owner, string contactDBPath)
        {
            this.owner = owner;
            this.contactDBPath = contactDBPath;
        }
        
        #endregion
        
        #region -- Override methods --
        
        /// <summary>
        /// Returns true even when the scan throws, since the error is only logged. The lock taken
        /// before try is released in finally whether Scan finishes or throws.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            AMDevice device = owner.Device.BaseDevice;
            device.BeginLockRes(AMDeviceResKey.AMDeviceCommunication);
            try
            {
                IOSDBRecover.Scan<DRContact>(
                    Path.GetDirectoryName(contactDBPath), // Folder that contains contact database.
                    this.OnContactCallback, // Callback function.
                    IOSDBRecover.ScanType.DeleteOnly, //deleted only recovery
                    IOSDBRecover.ScanDBType.AddressBook // scan type.
                    );
            }
            catch (Exception ex)
            {
                Loger.Error("Load deleted contact error:", ex);
            }
            finally
            {
                device.EndLockRes(AMDeviceResKey.AMDeviceCommunication);
            }
            return true;
        }
        
        #endregion
        
        #region -- Private methods --
        
        /// <summary>
        /// Runs a linear scan of owner.Contacts for each row. Because &amp;&amp; binds tighter than
        /// ||, there are two separate cases. A live row (Deleted false) matches an existing contact
        /// whose Id equals its RowID. A deleted row matches when the family, given and middle names
        /// are all equal under string ==. Example: a deleted row with LastName "Lee", FirstName
        /// "Ann" and MidddleName null matches a contact with FamilyName "Lee", GivenName "Ann" and
        /// a null MiddleName, because null == null is true.
        /// </summary>
        private bool Contains(DRContact contact)
        {
            foreach (IContact c in owner.Contacts)
            {
                if (contact.Deleted == false && c.Id == contact.RowID || contact.Deleted == true && c.FamilyName == contact.LastName && c.GivenName == contact.FirstName && c.MiddleName == contact.MidddleName)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        
        #region -- Event handlers --
        
        /// <summary>
        /// Scan calls this once per row. A null row is ignored.
        /// </summary>
        private unsafe void OnContactCallback(DRContact contact, int percent)
        {
            if (contact != null)
            {
                // Rows that Contains matches to an existing contact are skipped as duplicates.
                if (!this.Contains(contact))
                {
                    ContactRecord record = new ContactRecord();
                    // Marks the record as coming from a deleted row.
                    record.IsRecovered = contact.Deleted;
                    record.Id = contact.RowID;
                    record.firstname = contact.FirstName;
                    record.lastname = contact.LastName;
                    record.middlename = contact.MidddleName;
                    record.firstnameyomi = contact.FirstPhonetic;
                    record.lastnameyomi = contact.LastPhonetic;
                    record.prefix = contact.PrefixName;
                    record.suffix = contact.SuffixName;
                    record.nickname = contact.Nickname;
                    record.jobtitle = contact.JobTitle;
                    record.department = contact.Department;
                    record.companyname = contact.Company;
                    record.notes = contact.Note;
                    // default(DateTime) is passed as the fallback value for the birthday string.
                    record.birthday = DateTimeUtils.DateTimeFromString(contact.Birthday, default(DateTime));
                    record.createTime = DateTimeUtils.DateTimeFromEpoch(contact.CreationDate);
                    record.modifyTime = DateTimeUtils.DateTimeFromEpoch(contact.ModificationDate);
                    if (contact.imagestream != null)
                    {
                        // Dereferencing the pointer copies the buffer struct into a local before
                        // ToArray reads its bytes. The null check above keeps a null pointer from
                        // being dereferenced.
                        DRStreamBuffer streamBuffer = *contact.imagestream;
                        record.image = streamBuffer.ToArray();
                    }
                    Contact item = new Contact(owner, record);
                    foreach (DRContactProperty key in contact.vContactFields)
                    {
                        // Field types without a case here are dropped. Dates values are parsed to
                        // DateTime, with default(DateTime) as the fallback.
                        switch (key.fieldType)
                        {
                            case DRContactPropertyType.Phone:
                                item.PhoneNumbers.Add(key.Name, key.value).AcceptChanges();
                                break;
                            case DRContactPropertyType.Email:
                                item.Emails.Add(key.Name, key.value).AcceptChanges();
                                break;
                            case DRContactPropertyType.Website:
                                item.Websites.Add(key.Name, key.value).AcceptChanges();
                                break;
                            case DRContactPropertyType.IMAddress:
                                item.IMAddresses.Add(key.Name, key.value).AcceptChanges();
                                break;
                            case DRContactPropertyType.Related:
                                item.RelatedNames.Add(key.Name, key.value).AcceptChanges();
                                break;
                            case DRContactPropertyType.SocialProfile:
                                item.SocialProfiles.Add(key.Name, key.value).AcceptChanges();
                                break;
                            case DRContactPropertyType.Dates:
                                item.Dates.Add(key.Name, DateTimeUtils.DateTimeFromString(key.value, default(DateTime))).AcceptChanges();
                                break;
                        }
                    }
                    foreach (DRContactAddressProperty addr in contact.vContactAddress)
                    {
                        // The address parts are renamed onto the property: State becomes Province,
                        // Street becomes Address and ZIP becomes PostalCode.
                        IAddressProperty property = item.Addresses.Add(addr.Name);
                        DRContactAddressValue value = *addr.cAddress;
                        property.Province = value.State;
                        property.Country = value.Country;
                        property.City = value.City;
                        property.Address = value.Street;
                        property.PostalCode = value.ZIP;
                        property.SubLocality = value.SubLocality;
                        property.CountryCode = value.CountryCode;
                        property.AcceptChanges();
                    }
                    // The contact joins the list only after all its properties are filled, and
                    // AcceptChanges is then called on it as a whole.
                    owner.Contacts.ListAdd(item);
                    item.AcceptChanges();
                }
            }
        }
        #endregion
    }
}
