/*
 * Defines typed contact property items and the lists that hold them, each item exposing fields of
 * a record object held by its DataItem base as read-write properties. Every list adds items
 * through a typed Add that builds a new item and hands it to the base Add, and finds items by a
 * linear scan over Id that returns the first match or null. The copy constructors clone each
 * source item before adding it, then call the base AcceptChanges once the whole sequence has been
 * added. The Add overloads taking an int label store that label as decimal text in the item's
 * name. Group items hold only a group id and resolve their display name through a shared
 * IDataRowCollection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using ZALRELIN.Core.Database;
using ZALRELIN.Core;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// List of group memberships; unlike the other lists it keeps an IDataRowCollection so that
    /// items it creates can look up group names.
    /// </summary>
    public class ContactGroupPropertyList : DataItemList<ContactGroupProperty, IContactGroupProperty>, IContactGroupPropertyList
    {
        /// <summary>
        /// Handed to each item made by Add(int); items copied in by the second constructor keep
        /// whatever collection their source item carried, since Clone copies that reference.
        /// </summary>
        private IDataRowCollection dataRowCollection;

        internal ContactGroupPropertyList(IDataRowCollection dataRowCollection)
        {
            this.dataRowCollection = dataRowCollection;
        }

        /// <summary>
        /// Builds the list from clones of the given items; AcceptChanges runs once, after the loop
        /// has added every copy, and a null collection throws from the foreach.
        /// </summary>
        internal ContactGroupPropertyList(IDataRowCollection dataRowCollection, IEnumerable<IContactGroupProperty> collection)
        {
            this.dataRowCollection = dataRowCollection;

            foreach (IContactGroupProperty destProp in collection)
            {
                // Clone is declared to return object, so the result is cast back to the interface;
                // each clone carries the result of Record.Clone rather than the source item's
                // record reference.
                IContactGroupProperty clonedProperty = (IContactGroupProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        /// <summary>
        /// Adds without consulting Contains, so calling it twice with the same group id yields two
        /// items with that Id, and Find then returns the earlier one.
        /// </summary>
        public IContactGroupProperty Add(int groupid)
        {
            IContactGroupProperty newProp = new ContactGroupProperty(dataRowCollection, groupid);
            base.Add(newProp);
            return newProp;
        }

        /// <summary>
        /// Explicit implementation for the shared collection interface; it forwards to the typed
        /// Find below, so every interface lookup goes through one scan.
        /// </summary>
        IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Checks GroupId, which reads the same record field as Id, so this answers the same
        /// question as Find(groupid) != null.
        /// </summary>
        public bool Contains(int groupid)
        {
            foreach (ContactGroupProperty pop in this)
            {
                if (pop.GroupId == groupid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the inherited Find; calls made through a DataItemList-typed reference reach the
        /// base version, not this scan. Walks items in enumeration order, returns the first whose
        /// Id matches, and returns null when none does or the list is empty.
        /// </summary>
        public new ContactGroupProperty Find(int id)
        {
            foreach (ContactGroupProperty pop in this)
            {
                if (pop.Id == id)
                {
                    return pop;
                }
            }

            return null;
        }

        IContactGroupProperty IContactGroupPropertyList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Because Id and GroupId share one record field, renumbering a group item also changes
        /// which group it names. An oldid that no item has leaves the list unchanged; a newid
        /// already in use leaves two items with that Id.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactGroupProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        /// <summary>
        /// Explicit interface member that forwards to the base RejectChanges, so it is reached only
        /// through the interface or the base type.
        /// </summary>
        void IContactGroupPropertyList.RejectChanges()
        {
            base.RejectChanges();
        }
    }

    /// <summary>
    /// Holds name/value properties; same add, find and renumber pattern as the group list, without
    /// a row collection.
    /// </summary>
    public class ContactNormalPropertyList : DataItemList<ContactNormalProperty, IContactNormalProperty>, IContactNormalPropertyList
    {
        public ContactNormalPropertyList() { }

        /// <summary>
        /// Clones every source item and accepts changes once after the loop; a null collection
        /// throws from the foreach.
        /// </summary>
        public ContactNormalPropertyList(IEnumerable<IContactNormalProperty> collection)
        {
            foreach (IContactNormalProperty destProp in collection)
            {
                IContactNormalProperty clonedProperty = (IContactNormalProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        /// <summary>
        /// Creates the item with name and value only; Id and Primary are not set here and can be
        /// read or changed on the returned item.
        /// </summary>
        public IContactNormalProperty Add(string name, string value)
        {
            ContactNormalProperty newProp = new ContactNormalProperty(name, value);
            base.Add(newProp);

            return newProp;
        }

        /// <summary>
        /// Stores the label as its decimal text in the name field, so Add(2, "x") produces an item
        /// named "2" with value "x".
        /// </summary>
        public IContactNormalProperty Add(int labelId, string value)
        {
            return Add(labelId.ToString(), value);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Linear scan returning the first item with a matching Id, or null; it hides the base
        /// Find.
        /// </summary>
        public new ContactNormalProperty Find(int id)
        {
            foreach (ContactNormalProperty pop in this)
            {
                if (pop.Id == id)
                {
                    return pop;
                }
            }

            return null;
        }

        IContactNormalProperty IContactNormalPropertyList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Renumbers the first item with oldid; nothing happens if none has it, and no check stops
        /// newid from matching another item.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactNormalProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        void IContactNormalPropertyList.RejectChanges()
        {
            base.RejectChanges();
        }
    }

    /// <summary>
    /// IM property list; same pattern as the normal list, with items whose records also carry a
    /// service provider.
    /// </summary>
    public class ContactIMPropertyList : DataItemList<ContactIMProperty, IContactIMProperty>, IContactIMPropertyList
    {
        public ContactIMPropertyList() { }
        public ContactIMPropertyList(IEnumerable<IContactIMProperty> collection)
        {
            foreach (IContactIMProperty destProp in collection)
            {
                IContactIMProperty clonedProperty = (IContactIMProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        /// <summary>
        /// Sets only name and value; ServiceProvider and Primary are not set here and can be filled
        /// through the returned item.
        /// </summary>
        public IContactIMProperty Add(string name, string value)
        {
            ContactIMProperty newProp = new ContactIMProperty(name, value);
            base.Add(newProp);

            return newProp;
        }

        /// <summary>
        /// Same decimal-text conversion as the other label overloads: label 5 becomes name "5".
        /// </summary>
        public IContactIMProperty Add(int labelId, string value)
        {
            return Add(labelId.ToString(), value);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
        {
            return this.Find(id);
        }

        public new ContactIMProperty Find(int id)
        {
            foreach (ContactIMProperty pop in this)
            {
                if (pop.Id == id)
                {
                    return pop;
                }
            }

            return null;
        }

        IContactIMProperty IContactIMPropertyList.Find(int id)
        {
            return this.Find(id);
        }

        public void UpdateId(int oldid, int newid)
        {
            ContactIMProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        void IContactIMPropertyList.RejectChanges()
        {
            base.RejectChanges();
        }
    }

    /// <summary>
    /// Address list; Add takes only a name, and the address parts are filled through the returned
    /// item's properties afterwards.
    /// </summary>
    public class ContactAddressPropertyList : DataItemList<AddressProperty, IAddressProperty>, IContactAddressPropertyList
    {
        public ContactAddressPropertyList() { }
        public ContactAddressPropertyList(IEnumerable<IAddressProperty> collection)
        {
            foreach (IAddressProperty destProp in collection)
            {
                IAddressProperty clonedProperty = (IAddressProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        public IAddressProperty Add(string name)
        {
            AddressProperty newProp = new AddressProperty(name);
            base.Add(newProp);

            return newProp;
        }

        /// <summary>
        /// Label 3 becomes name "3"; no address parts are set.
        /// </summary>
        public IAddressProperty Add(int labelId)
        {
            return Add(labelId.ToString());
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
        {
            return this.Find(id);
        }

        IAddressProperty IContactAddressPropertyList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Scans for the first address whose Id matches and returns null if none does.
        /// </summary>
        public new AddressProperty Find(int id)
        {
            foreach (AddressProperty pop in this)
            {
                if (pop.Id == id)
                {
                    return pop;
                }
            }

            return null;
        }

        public void UpdateId(int oldid, int newid)
        {
            AddressProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        void IContactAddressPropertyList.RejectChanges()
        {
            base.RejectChanges();
        }
    }

    /// <summary>
    /// List of bare string values; its items get their Id from a random draw made when each record
    /// is created.
    /// </summary>
    public class ContactStringPropertyList : DataItemList<StringProperty, IContactStringProperty>, IContactStringPropertyList
	{
        public ContactStringPropertyList() { }
        public ContactStringPropertyList(IEnumerable<IContactStringProperty> collection)
        {
            foreach (IContactStringProperty destProp in collection)
            {
                IContactStringProperty clonedProperty = (IContactStringProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        /// <summary>
        /// The new item's Id is whatever its StringRecord constructor drew, so callers read Id from
        /// the returned item rather than predicting it.
        /// </summary>
        public IContactStringProperty Add(string value)
        {
            StringProperty newProp = new StringProperty(value);
            base.Add(newProp);

            return newProp;
        }

		IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
		{
			return this.Find(id);
		}

		IContactStringProperty IContactStringPropertyList.Find(int id)
		{
			return this.Find(id);
		}

		public new StringProperty Find(int id)
		{
			foreach (StringProperty pop in this)
			{
				if (pop.Id == id)
				{
					return pop;
				}
			}

			return null;
		}

        /// <summary>
        /// Replaces a drawn Id with a caller-chosen one; the first item holding oldid is changed,
        /// and a missing oldid is ignored.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            StringProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        void IContactStringPropertyList.RejectChanges()
		{
			base.RejectChanges();
		}
	}

    /// <summary>
    /// Organization list; Add uses the three-argument item constructor, so department and the other
    /// extra fields start unset.
    /// </summary>
    public class ContactOrganizationPropertyList : DataItemList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
    {
        public ContactOrganizationPropertyList() { }
        public ContactOrganizationPropertyList(IEnumerable<IOrganizationProperty> collection)
        {
            foreach (IOrganizationProperty destProp in collection)
            {
                IOrganizationProperty clonedProperty = (IOrganizationProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        public IOrganizationProperty Add(string name, string company, string title)
        {
            OrganizationProperty newProp = new OrganizationProperty(name, company, title);
            base.Add(newProp);

            return newProp;
        }

        /// <summary>
        /// Label 1 becomes name "1"; company and title pass through unchanged in their positions.
        /// </summary>
        public IOrganizationProperty Add(int labelId, string company, string title)
        {
            return Add(labelId.ToString(), company, title);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
        {
            return this.Find(id);
        }

        IOrganizationProperty IContactOrganizationPropertyList.Find(int id)
        {
            return this.Find(id);
        }

        public new OrganizationProperty Find(int id)
        {
            foreach (OrganizationProperty pop in this)
            {
                if (pop.Id == id)
                {
                    return pop;
                }
            }

            return null;
        }

        public void UpdateId(int oldid, int newid)
        {
            OrganizationProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        void IContactOrganizationPropertyList.RejectChanges()
        {
            base.RejectChanges();
        }
    }

    /// <summary>
    /// Date list; items pair a name with a DateTime value.
    /// </summary>
    public class ContactDatePropertyList : DataItemList<ContactDateProperty, IContactDateProperty>, IContactDatePropertyList
	{
        public ContactDatePropertyList() { }
        public ContactDatePropertyList(IEnumerable<IContactDateProperty> collection)
        {
            foreach (IContactDateProperty destProp in collection)
            {
                IContactDateProperty clonedProperty = (IContactDateProperty)destProp.Clone();
                base.Add(clonedProperty);
            }

            base.AcceptChanges();
        }

        public IContactDateProperty Add(string name, DateTime value)
        {
            IContactDateProperty newProp = new ContactDateProperty(name, value);
            base.Add(newProp);

            return newProp;
        }

        /// <summary>
        /// Converts the label to decimal text, so Add(4, d) stores name "4" and value d.
        /// </summary>
        public IContactDateProperty Add(int labelId, DateTime value)
        {
            return Add(labelId.ToString(), value);
        }

		IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
		{
			return this.Find(id);
		}

		IContactDateProperty IContactDatePropertyList.Find(int id)
		{
			return this.Find(id);
		}

		public new ContactDateProperty Find(int id)
		{
			foreach (ContactDateProperty pop in this)
			{
				if (pop.Id == id)
				{
					return pop;
				}
			}

			return null;
		}

        /// <summary>
        /// No-op when oldid is absent; otherwise the first matching item takes newid.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactDateProperty group = Find(oldid);
            if (group != null)
                group.Id = newid;
        }

        void IContactDatePropertyList.RejectChanges()
		{
			base.RejectChanges();
		}

    }   

    /// <summary>
    /// Membership of a contact in one group: the record stores only the group id, and the display
    /// name is looked up on demand.
    /// </summary>
    public class ContactGroupProperty : DataItem<ContactGroupProperty.GroupRecord>, IContactGroupProperty
    {
        public class GroupRecord : DataRecord
        {
            [DataRecordField(true)]
            public int id;
        }

        /// <summary>
        /// Source for Name lookups; set by the internal constructor and shared by reference with
        /// copies made by Clone.
        /// </summary>
        private IDataRowCollection dataRowCollection;

        /// <summary>
        /// Internal, so code outside the assembly gets items through ContactGroupPropertyList.Add,
        /// which passes the list's row collection.
        /// </summary>
        internal ContactGroupProperty(IDataRowCollection dataRowCollection, int groupid)
        {
            this.dataRowCollection = dataRowCollection;

            base.Record.id = groupid;
        }

        /// <summary>
        /// Id and GroupId both read and write record field id, so setting either changes the other.
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public int GroupId
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// Queries ContactGroups.Find with GroupId on every read rather than caching; returns an
        /// empty string when no group has that id.
        /// </summary>
        public string Name
        {
            get
            {
                IContactGroup group = dataRowCollection.ContactGroups.Find(GroupId);
                if (group != null)
                    return group.Name;
                return string.Empty;
            }
        }

        /// <summary>
        /// MemberwiseClone copies the row collection reference, then Record is replaced with the
        /// result of Record.Clone instead of the reference MemberwiseClone copied.
        /// </summary>
        public virtual object Clone()
        {
            ContactGroupProperty newProp = (ContactGroupProperty)base.MemberwiseClone();
            newProp.Record = (GroupRecord)base.Record.Clone();
            return newProp;

        }
    }

    /// <summary>
    /// IM property backed by an IMNormalRecord, adding a service provider to the name, value and
    /// Primary fields.
    /// </summary>
    public class ContactIMProperty : DataItem<IMNormalRecord>, IContactIMProperty
    {
        /// <summary>
        /// Writes into the record the DataItem base already holds rather than creating one.
        /// </summary>
        public ContactIMProperty(string name, string value)
        {
            base.Record.name = name;
            base.Record.value = value;
        }

        /// <summary>
        /// Adopts the given record as this item's record instead of the one the base holds, so the
        /// item reads and writes that record's fields.
        /// </summary>
        public ContactIMProperty(IMNormalRecord record)
        {
            base.Record = record;
        }

        public int Id
        {
            get { return base.Record.id; }
            set { base.Record.id = value; }
        }

        public string Name
        {
            get { return base.Record.name; }
            set { base.Record.name = value; }
        }

        public string ServiceProvider
        {
            get { return base.Record.serviceprovider; }
            set { base.Record.serviceprovider = value; }
        }

        public string Value
        {
            get { return base.Record.value; }
            set { base.Record.value = value; }
        }

        public int Primary
        {
            get { return base.Record.primary; }
            set { base.Record.primary = value; }
        }

        /// <summary>
        /// Shallow-copies the item, then gives the copy the result of cloning the record.
        /// </summary>
        public virtual object Clone()
        {
            ContactIMProperty newProp = (ContactIMProperty)base.MemberwiseClone();
            newProp.Record = (IMNormalRecord)base.Record.Clone();
            return newProp;
        }
    }

    /// <summary>
    /// Name/value property with an int Primary field, backed by NormalRecord.
    /// </summary>
    public class ContactNormalProperty : DataItem<NormalRecord>, IContactNormalProperty
    {
        public ContactNormalProperty(string name, string value)
        {
            base.Record.name = name;
            base.Record.value = value;
        }

        public ContactNormalProperty(NormalRecord record)
        {
            base.Record = record;
        }

        public int Id
        {
            get { return base.Record.id; }
            set { base.Record.id = value; }
        }

        public string Name
        {
            get { return base.Record.name; }
            set { base.Record.name = value; }
        }

        public string Value
        {
            get { return base.Record.value; }
            set { base.Record.value = value; }
        }

        public int Primary
        {
            get { return base.Record.primary; }
            set { base.Record.primary = value; }
        }

        public virtual object Clone()
        {
            ContactNormalProperty newProp = (ContactNormalProperty)base.MemberwiseClone();
            newProp.Record = (NormalRecord)base.Record.Clone();
            return newProp;
        }
    }

    /// <summary>
    /// Single string value with its own nested record type whose id is drawn at random.
    /// </summary>
    public class StringProperty : DataItem<StringProperty.StringRecord>, IContactStringProperty
    {
        public class StringRecord : DataRecord
        {
            /// <summary>
            /// One generator shared by every StringRecord; OrganizationRecord has a separate one.
            /// </summary>
            private static readonly Random idRandom = new Random();

            [DataRecordField(true)]
            public int id;

            [DataRecordField()]
            public string value;

            /// <summary>
            /// System.Random is not thread-safe, so the draw is locked; Next() yields a
            /// non-negative int below int.MaxValue, for example any value from 0 to 2147483646.
            /// </summary>
            public StringRecord()
            {
                lock (idRandom)
                {
                    id = idRandom.Next();
                }
            }
        }

        /// <summary>
        /// Sets only the value; the id is left to the record's constructor.
        /// </summary>
        public StringProperty(string value)
        {
            base.Record.value = value;
        }

        public int Id
        {
            get { return base.Record.id; }
            set { base.Record.id = value; }
        }

        public string Value
        {
            get { return base.Record.value; }
            set { base.Record.value = value; }
        }

        public virtual object Clone()
        {
            StringProperty newProp = (StringProperty)base.MemberwiseClone();
            newProp.Record = (StringRecord)base.Record.Clone();
            return newProp;
        }
    }

    /// <summary>
    /// Postal address property over an AddressRecord; constructors set the name or adopt a whole
    /// record, and every other part is set through properties.
    /// </summary>
    public class AddressProperty : DataItem<AddressRecord>, IAddressProperty
    {
        public AddressProperty(string name)
        {
            base.Record.name = name;
        }

        public AddressProperty(AddressRecord record)
        {
            base.Record = record;
        }

        public int Id
        {
            get { return base.Record.id; }
            set { base.Record.id = value; }
        }

        public string Name
        {
            get { return base.Record.name; }
            set { base.Record.name = value; }
        }

        public string Address
        {
            get { return base.Record.address; }
            set { base.Record.address = value; }
        }

        public string Country
        {
            get { return base.Record.country; }
            set { base.Record.country = value; }
        }

        public string Province
        {
            get { return base.Record.province; }
            set { base.Record.province = value; }
        }

        public string City
        {
            get { return base.Record.city; }
            set { base.Record.city = value; }
        }

        public string Street
        {
            get { return base.Record.street; }
            set { base.Record.street = value; }
        }

        public string PostalCode
        {
            get { return base.Record.postcode; }
            set { base.Record.postcode = value; }
        }

        public string POBox
        {
            get { return base.Record.pobox; }
            set { base.Record.pobox = value; }
        }

        public string ExtendedData
        {
            get { return base.Record.extendedData; }
            set { base.Record.extendedData = value; }
        }

        public virtual object Clone()
        {
            AddressProperty newProp = (AddressProperty)base.MemberwiseClone();
            newProp.Record = (AddressRecord)base.Record.Clone();
            return newProp;
        }
    }

    /// <summary>
    /// Organization property with its own nested record, whose id is drawn at random like
    /// StringRecord's.
    /// </summary>
    public class OrganizationProperty : DataItem<OrganizationProperty.OrganizationRecord>, IOrganizationProperty
    {
        public class OrganizationRecord : DataRecord
        {
            private static readonly Random idRandom = new Random();

            [DataRecordField(true)]
            public int id;

            [DataRecordField()]
            public string name;

            [DataRecordField()]
            public string company;

            [DataRecordField()]
            public string department;

            [DataRecordField()]
            public string job;

            [DataRecordField()]
            public string title;

            [DataRecordField()]
            public string symbol;

            [DataRecordField()]
            public string pronunciation;

            [DataRecordField()]
            public string officelocation;

            /// <summary>
            /// Draws the id under a lock on this class's own generator; the value is not compared
            /// with ids already in use.
            /// </summary>
            public OrganizationRecord()
            {
                lock (idRandom)
                {
                    id = idRandom.Next();
                }
            }
        }

        public OrganizationProperty(string name, string company, string title)
        {
            base.Record.name = name;
            base.Record.company = company;
            base.Record.title = title;
        }

        /// <summary>
        /// Takes department second and company third, while the three-argument overload takes
        /// company second; switching overloads means moving arguments.
        /// </summary>
        public OrganizationProperty(string name, string department, string company, string title)
        {
            base.Record.name = name;
            base.Record.department = department;
            base.Record.company = company;
            base.Record.title = title;
        }

        public int Id
        {
            get { return base.Record.id; }
            set { base.Record.id = value; }
        }

        public string Name
        {
            get { return base.Record.name; }
            set { base.Record.name = value; }
        }

        public string Department
        {
            get { return base.Record.department; }
            set { base.Record.department = value; }
        }

        public string Company
        {
            get { return base.Record.company; }
            set { base.Record.company = value; }
        }

        public string Job
        {
            get { return base.Record.job; }
            set { base.Record.job = value; }
        }

        public string Title
        {
            get { return base.Record.title; }
            set { base.Record.title = value; }
        }

        public string Symbol
        {
            get { return base.Record.symbol; }
            set { base.Record.symbol = value; }
        }

        /// <summary>
        /// Maps to record field pronunciation; the property name differs from the field name.
        /// </summary>
        public string CompanyPronunciation
        {
            get { return base.Record.pronunciation; }
            set { base.Record.pronunciation = value; }
        }

        public string OfficeLocation
        {
            get { return base.Record.officelocation; }
            set { base.Record.officelocation = value; }
        }

        public virtual object Clone()
        {
            OrganizationProperty newProp = (OrganizationProperty)base.MemberwiseClone();
            newProp.Record = (OrganizationRecord)base.Record.Clone();
            return newProp;
        }
    }

    /// <summary>
    /// Date property pairing a name with a DateTime value in a DateRecord.
    /// </summary>
    public class ContactDateProperty : DataItem<DateRecord>, IContactDateProperty
	{
        public ContactDateProperty(string name, DateTime value)
        {
            base.Record.name = name;
            base.Record.value = value;
        }

        /// <summary>
        /// Adopts the given record in place of the base's record.
        /// </summary>
        public ContactDateProperty(DateRecord record)
        {
            base.Record = record;
        }

		public DateTime Value
		{
			get { return base.Record.value; }
			set { base.Record.value = value; }
		}

		public int Id
		{
			get { return base.Record.id; }
			set { base.Record.id = value; }
		}

		public string Name
		{
			get { return base.Record.name; }
			set { base.Record.name = value; }
		}	

		public virtual object Clone()
		{
			ContactDateProperty newProp = (ContactDateProperty)base.MemberwiseClone();
			newProp.Record = (DateRecord)base.Record.Clone();
			return newProp;
		}
	}
}
