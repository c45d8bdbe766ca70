/*
 * Wraps one contact record as an editable contact item. Single-valued fields such as names, times
 * and picture read and write the record directly, while multi-valued fields live in thirteen typed
 * property lists created by the base constructor. Every list's ItemChanged event is routed to
 * SubItemChanged, so adding, removing or resetting list entries marks the contact as modified. The
 * record-loading constructor first runs the base constructor, then copies the record's nickname,
 * notes, organization and birthday columns into the lists. Save wraps the contact in a
 * ContactSaveTask and hands it to the owning ContactManager; the nested generic property and list
 * types supply the per-entry objects.
 */
using System;
namespace ZALRELIN.Device.IOS
{
	class Contact:DataItem<Contacts.ContactRecord>,IContact,IAccount,IMobileItemSync,IContact2,ICountact3
	{
		/// <summary>
		/// Manager this contact belongs to; it supplies the local account at construction, takes
		/// save tasks, and is used by GroupProperty to resolve group names.
		/// </summary>
		ContactManager owner;


		#region Contact Properties
		GroupPropertyList groups;
		NormalPropertyList emails;
		NormalPropertyList numbers;
		IMPropertyList ims; 
		NormalPropertyList sip;
		AddressPropertyList addresses;
		OrganizationPropertyList organizations;
		DatePropertyList dates;
		NormalPropertyList websites;
		StringPropertyList nicknames;
		StringPropertyList notes;

		/// <summary>
		/// Account id and type are kept on the contact object, while the account name is written
		/// into the record through AccountName.
		/// </summary>
		int accountId;
		string accountType;

		NormalPropertyList relatedNames;
		IMPropertyList socialProfiles;
		#endregion

		#region internal variables
		/// <summary>
		/// Plain value exposed through StoreType; nothing in this class reads it. It starts at 0.
		/// </summary>
		internal int storeType = 0;
		#endregion

		/// <summary>
		/// Base constructor: copies the local account's id, name and type when the manager has one,
		/// creates every property list empty, and wires their change events. Both constructors
		/// depend on it running first.
		/// </summary>
		internal Contact(ContactManager owner)
		{
			this.owner = owner;
			ContactAccount account=owner.Accounts.LocalAccount;
			if(account!=null)
			{
				accountId=account.ID;
				AccountName=account.Name;
				accountType=account.Type;
			}

		
			///Property lists.
			groups=new GroupPropertyList(this);
			emails=new NormalPropertyList();
			numbers=new NormalPropertyList();
			ims=new IMPropertyList();
			sip=new NormalPropertyList();
			addresses=new AddressPropertyList();
			organizations=new OrganizationPropertyList();

			websites=new NormalPropertyList();
			nicknames=new StringPropertyList();
			notes=new StringPropertyList();
			dates=new DatePropertyList();

			relatedNames=new NormalPropertyList();
			socialProfiles=new IMPropertyList();

			// Must follow list creation, since it subscribes to events on each list field.
			HookSubChanged();
		}


		/// <summary>
		/// Subscribes the same handler to all thirteen lists. A list created or replaced elsewhere
		/// would not mark the contact modified unless it is hooked here too.
		/// </summary>
		void HookSubChanged()
		{
			groups.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			emails.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			numbers.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			ims.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			sip.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			addresses.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			organizations.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			websites.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			nicknames.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			notes.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			dates.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			relatedNames.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
			socialProfiles.ItemChanged+=new DataItemChangeEventHandler(SubItemChanged);
		}




		/// <summary>
		/// Promotes the contact to Modified when a sub-list gains, loses or resets entries. Any
		/// other action leaves the state alone.
		/// </summary>
		void  SubItemChanged(object sender, DataItemChangeEventArgs e)
		{
			DataItemAction action=e.Action;
			//a change in a sub list marks the contact as modified
			if(action==DataItemAction.Remove || action==DataItemAction.Reset || action==DataItemAction.Add)
			{
				// Only an Unchanged contact is promoted, so a contact already in another state
				// keeps that state instead of being overwritten with Modified.
				if(ItemState==DataItemState.Unchanged)
					SetModified();
			}
		}






		/// <summary>
		/// Loading constructor: the base constructor has already built and hooked the empty lists,
		/// and this one then fills the lists from the record's fixed columns.
		/// </summary>
		internal Contact(ContactManager owner,Contacts.ContactRecord record):this(owner)
		{
			Record=record;
			ContactAccount account=owner.Accounts.LocalAccount;
			if(account!=null)
			{
				accountId=account.ID;
				AccountName=account.Name;
				accountType=account.Type;
			}

			#region add fixed columns
		
			// Each fixed column becomes a list entry only when it holds data. The entry is added
			// with ListAdd and accepts its changes at once, so a freshly loaded contact's entries
			// start in their accepted state rather than as new edits.
			if(!string.IsNullOrEmpty(record.nickname))
			{
				StringProperty nickname=new StringProperty(record.nickname);
				nicknames.ListAdd(nickname);
				nickname.AcceptChanges();
			}
			if(!string.IsNullOrEmpty(record.notes))
			{
				StringProperty note=new StringProperty(record.notes);
				notes.ListAdd(note);
				note.AcceptChanges();
			}

			// One organization entry is made if any of the three columns is non-empty. For
			// example, a record with only companyname set gives one entry whose department and
			// title are taken from the record as they are.
			if(!string.IsNullOrEmpty(record.jobtitle) || !string.IsNullOrEmpty(record.department) || !string.IsNullOrEmpty(record.companyname))
			{
				OrganizationProperty organization=new OrganizationProperty("2",record.department,record.companyname,record.jobtitle);
				organizations.ListAdd(organization);
				organization.AcceptChanges();
			}
			// DateTime.MinValue marks a record without a birthday, so no date entry is added in
			// that case.
			if(record.birthday!=DateTime.MinValue)
			{
				DateProperty birthday=new DateProperty("11",record.birthday);
				dates.ListAdd(birthday);
				birthday.AcceptChanges();
			}
			#endregion

		}




		/// <summary>
		/// Builds the save task and passes it to the manager through AddTaskDelayCommit instead of
		/// running it here. The returned task lets the caller follow progress, and completed
		/// receives userState.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task=GetSaveTask(completed,userState);
			owner.AddTaskDelayCommit(task);
			return task;
		}

		/// <summary>
		/// Separated from Save so that callers inside the assembly can get a save task without
		/// queuing it with the manager.
		/// </summary>
		internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			return new Contacts.ContactSaveTask(this,completed,userState);
		}



		#region public
		internal ContactManager Owner
		{
			get
			{
				return owner;
			}
		}
		public int Id
		{
			get
			{
				return Record.Id;
			}
			set
			{
				Record.Id=value;
			}
		}

		internal int StoreType
		{
			get
			{
				return storeType;
			}
			set
			{
				storeType=value;
			}
		}

		public string Guid
		{
			get
			{
				return Record.guid;
			}
			set
			{
				Record.guid=value;
			}
		}
		public string AccountName
		{
			get
			{
				return Record.accountname;
			}
			set
			{
				Record.accountname=value;
			}
		}
		public int NameId
		{
			get
			{
				return Record.nameid;
			}
			set
			{
				Record.nameid=value;
			}
		}

		public string GivenName
		{
			get
			{
				return Record.firstname;
			}
			set
			{
				Record.firstname=value;
			}
		}
		public string MiddleName
		{
			get
			{
				return Record.middlename;
			}
			set
			{
				Record.middlename=value;
			}
		}
		public string FamilyName
		{
			get
			{
				return Record.lastname;
			}
			set
			{
				Record.lastname=value;
			}
		}
		public string MaidenName
		{
			get
			{
				return Record.maidenname;
			}
			set
			{
				Record.maidenname=value;
			}
		}
		public string FullName
		{
			get
			{
				return Record.FullName;
			}
			set
			{
				Record.FullName=value;
			}
		}
		public string FormalName
		{
			get
			{
				return Record.formalname;
			}
			set
			{
				Record.formalname=value;
			}
		}
		public string Picture
		{
			get
			{
				return Record.picture;
			}
			set
			{
				Record.picture=value;
			}
		}
		public byte[] PictureData
		{
			get
			{
				return Record.image;
			}
			set
			{
				Record.image=value;
			}
		}

		public string RingTone
		{
			get
			{
				return Record.ringtone;
			}
			set
			{
				Record.ringtone=value;
			}
		}
		public DateTime CreateTime
		{
			get
			{
				return Record.createTime;
			}
			set
			{
				Record.createTime=value;
			}
		}
		public DateTime ModifiedTime
		{
			get
			{
				return Record.modifyTime;
			}
			set
			{
				Record.modifyTime=value;
			}
		}

		public string Prefix 
		{
			get
			{
				return Record.prefix;
			}
			set
			{
				Record.prefix=value;
			}
		}

		public string Suffix
		{
			get
			{
				return Record.suffix;
			}
			set
			{
				Record.suffix=value;
			}
		}

		/// <summary>
		/// The three pronunciation setters store null for both null and empty input. Setting "" and
		/// then reading gives null, so callers never see an empty string come back from these
		/// fields.
		/// </summary>
		public string GivenPronunciation
		{
			get
			{
				return Record.firstnameyomi;
			}
			set
			{
				if(string.IsNullOrEmpty(value))
					Record.firstnameyomi=null;
				else Record.firstnameyomi=value;
			}
		}
		public string FamilyPronunciation
		{
			get
			{
				return Record.lastnameyomi;
			}
			set
			{
				if(string.IsNullOrEmpty(value))
					Record.lastnameyomi=null;
				else
					Record.lastnameyomi=value;
			}
		}
		public string MiddlePronunciation
		{
			get
			{
				return Record.middlenameyomi;
			}
			set
			{
				if(string.IsNullOrEmpty(value))
					Record.middlenameyomi=null;
				else
					Record.middlenameyomi=value;
			}
		}
		
		public bool Favorited
		{
			get
			{
				return Record.favorited;
			}
			set
			{
				Record.favorited=value;
			}
		}
		#endregion

		#region proeprties
		#region interface property implementation
		/// <summary>
		/// Each list is exposed twice: as its concrete type for code in this assembly and through
		/// an explicit interface member for callers of IContact or IContact2. Both return the same
		/// instance.
		/// </summary>
		public GroupPropertyList Groups
		{
			get
			{
				return groups;
			}
		}
		IContactGroupPropertyList IContact.Groups
		{
			get
			{
				return groups;
			}
		}
		public NormalPropertyList Emails
		{
			get
			{
				return emails;
			}
		}
		IContactNormalPropertyList IContact.Emails
		{
			get
			{
				return emails;
			}
		}
		public NormalPropertyList PhoneNumbers
		{
			get
			{
				return numbers;
			}
		}
		IContactNormalPropertyList IContact.PhoneNumbers
		{
			get
			{
				return numbers;
			}
		}
		public IMPropertyList IMAddresses
		{
			get
			{
				return ims;
			}
		}
		IContactIMPropertyList IContact.IMAddresses
		{
			get
			{
				return ims;
			}
		}
		public AddressPropertyList Addresses
		{
			get
			{
				return addresses;
			}
		}
		IContactAddressPropertyList IContact.Addresses
		{
			get
			{
				return addresses;
			}
		}
		public OrganizationPropertyList Organizations
		{
			get
			{
				return organizations;
			}
		}
		IContactOrganizationPropertyList IContact.Organizations
		{
			get
			{
				return organizations;
			}
		}
		public NormalPropertyList Websites
		{
			get
			{
				return websites;
			}
		}
		IContactNormalPropertyList IContact.Websites
		{
			get
			{
				return websites;
			}
		}

		public StringPropertyList NickNames
		{
			get
			{
				return nicknames;
			}
		}
		IContactStringPropertyList IContact.NickNames
		{
			get
			{
				return nicknames;
			}
		}

		public StringPropertyList Notes
		{
			get
			{
				return notes;
			}
		}
		IContactStringPropertyList IContact.Notes
		{
			get
			{
				return notes;
			}
		}

		public DatePropertyList Dates
		{
			get
			{
				return dates;
			}
		}
		IContactDatePropertyList IContact.Dates
		{
			get
			{
				return dates;
			}
		}

		public NormalPropertyList Sips
		{
			get
			{
				return sip;
			}
		}
		IContactNormalPropertyList IContact.Sips
		{
			get
			{
				return sip;
			}
		}

		public NormalPropertyList RelatedNames
		{
			get
			{
				return relatedNames;
			}
		}
		IContactNormalPropertyList IContact2.RelatedNames
		{
			get
			{
				return relatedNames;
			}
		}

		public IMPropertyList SocialProfiles
		{
			get
			{
				return socialProfiles;
			}
		}
		IContactIMPropertyList IContact2.SocialProfiles
		{
			get
			{
				return socialProfiles;
			}
		}

		#endregion

		internal string Key
		{
			get
			{
				return Record.Key;
			}
			set
			{
				Record.Key=value;
			}
		}
		
		public string AccountType
		
		{
			get{
				return accountType;
			}
			set
			{
				accountType=value;
			}
		}

		public int AccountId
		{
			get
			{
				return accountId;
			}
			set
			{
				accountId=value;
			}
		}

		#region basic property types
		/// <summary>
		/// Base for one contact entry backed by a PropertyRecord. Id and OwnerId pass through to
		/// the record.
		/// </summary>
		internal class Property<T>:DataItem<T>,IContactProperty,ICloneable 
			where T:Contacts.ContactRecord.PropertyRecord,new()
		{
			public Property(){}
			public Property(T record)
			{
				Record=record;
			}
			public int Id
			{
				get
				{
					return Record.Id;
				}
				set
				{
					Record.Id=value;
				}
			}
			public string OwnerId
			{
				get{return Record.ownerId;}
				set{Record.ownerId=value;}
			}
			public virtual void Assign(Property<T> source)
			{
				// Replaces this entry's record with the source record's own Clone. Only Record is
				// copied, so fields held on the property object itself are not carried over.
				Record=(T)source.Record.Clone();
			}
			public virtual object Clone()
			{
				// Creates the clone through the parameterless constructor of the runtime type, so
				// every subclass needs one; each subclass here has one. Cloning an
				// IMAddressProperty therefore yields an IMAddressProperty that holds a cloned
				// record.
				Property<T> clone=(Property<T>)Activator.CreateInstance(this.GetType());
				clone.Assign(this);
				return clone;
			}
			
		}

		/// <summary>
		/// Adds a name and a free-text label to the record. Lists in this file store numeric label
		/// ids in Name as decimal strings.
		/// </summary>
		internal class NamedProperty<T>:Property<T>,INamedProperty 
			where T:Contacts.ContactRecord.NamedPropertyRecord,new()
		{
			public NamedProperty(){}
			public NamedProperty(T record):base(record){}
			public string Name
			{
				get
				{
					return Record.name;
				}
				set
				{
					Record.name=value;
				}
			}

			public string LabelName
			{
				get
				{
					return Record.label;
				}
				set
				{
					Record.label=value;
				}
			}
		}

		
		/// <summary>
		/// Name plus a string value and a primary marker, used for emails, phone numbers, SIP,
		/// websites and related names.
		/// </summary>
		internal class NormalProperty<T>:NamedProperty<T> ,IContactNormalProperty
			where T:Contacts.ContactRecord.NormalPropertyRecord,new()
		{
			public NormalProperty(){}
			public NormalProperty(T record):base(record){}
			

			public string Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value=value;
				}
			}

			public int Primary
			{
				get
				{
					return Record.primary;
				}
				set
				{
					Record.primary=value;
				}
			}
		}

		internal class NormalProperty:NormalProperty<Contacts.ContactRecord.NormalPropertyRecord>
		{
			public NormalProperty(){}
			public NormalProperty(string name,string value)
			{
				Record.name=name;
				Record.value=value;
			}
			public NormalProperty(Contacts.ContactRecord.NormalPropertyRecord record):base(record){}
		}

		internal class StringProperty:Property<Contacts.ContactRecord.StringPropertyRecord>,IContactStringProperty
		{
			public StringProperty(){}
			public StringProperty(Contacts.ContactRecord.StringPropertyRecord record):base(record){}
			public StringProperty(string value)
			{
				Record.value=value;
			}
			public string Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value=value;
				}
			}
		}
		/// <summary>
		/// Membership of the contact in one group. Only the group id is stored; the display name is
		/// looked up on each read.
		/// </summary>
		internal class GroupProperty:Property<Contacts.ContactRecord.GroupPropertyRecord>,IContactGroupProperty 
		{
			/// <summary>
			/// Needed by Name. GroupPropertyList sets it on every add, and the record-based
			/// constructor leaves it unset.
			/// </summary>
			internal Contact owner;
			public GroupProperty(){}
			public GroupProperty(Contacts.ContactRecord.GroupPropertyRecord record):base(record){}
			public GroupProperty(Contact owner)
			{
				this.owner=owner;
			}
			public int GroupId
			{
				get
				{
					return Record.GroupId;
				}
				set
				{
					Record.GroupId=value;
				}
			}
			public string Name
			{
				get
				{
					// Looks the group up through the contact's manager on every read and returns
					// an empty string when the id matches no group. owner must be set before this
					// is called.
					IContactGroup group=owner.owner.Groups.Find(GroupId);
					if(group!=null)
						return group.Name;
					else
						return string.Empty;
				}
			}
		}

		internal class IMAddressProperty:NamedProperty<Contacts.ContactRecord.IMAddressPropertyRecord>,IContactIMProperty
		{
			public IMAddressProperty(){}
			public IMAddressProperty(string name,string value)
			{
				Record.name=name;
				Record.user=value;
			}
			public IMAddressProperty(Contacts.ContactRecord.IMAddressPropertyRecord record):base(record){}

			/// <summary>
			/// Sets Name, and sometimes ServiceProvider, from raw label data; nothing happens when
			/// type is empty. The lookup source is chosen in order: service if given, otherwise
			/// label, otherwise type.
			/// </summary>
			internal void ParseLabel(string type, string label, string service)
			{
				//guess service name
		
				if(!string.IsNullOrEmpty(type))
				{
					try
					{
						Base.PropertyLabelId id=0;
						if(!string.IsNullOrEmpty(service))
							id=Base.IMServiceMapping.GetLabelType(service);
						else if(!string.IsNullOrEmpty(label))
						{
							id=Base.IMServiceMapping.GetLabelId(label);
							if(id!=Base.PropertyLabelId.Unknown)
								service=Base.IMServiceMapping.GetIMService(id);
						}
						else
							id=Base.IMServiceMapping.GetLabelId(type);
						//any Known labael;
						if(id!=0 && id!=Base.PropertyLabelId.Unknown)
							Name=( ((int)id).ToString());
						else  if(string.IsNullOrEmpty(label))
							Name=( ((int)id).ToString());
						else
						{
							// With type "x", no service and a label that maps to Unknown, both
							// Name and ServiceProvider become that label text.
							Name=label;
							ServiceProvider=label; //also set service anyway
						}
					}
					catch  //GetLabelId exception maybe not exist 
					{
						// Any exception from the mapping lookups falls back to the raw label as
						// the name.
						Name=label;
					}
				}

			}		

			public string ServiceProvider
			{
				get
				{
					return Record.service;
				}
				set
				{
					Record.service=value;
				}
			}
			public string Value
			{
				get
				{
					return Record.user;
				}
				set
				{
					Record.user=value;
				}
			}

			public int Primary
			{
				get
				{
					return Record.primary;
				}
				set
				{
					Record.primary=value;
				}
			}
		}
		internal class AddressProperty:NamedProperty<Contacts.ContactRecord.AddressPropertyRecord>,IAddressProperty
		{
			public AddressProperty(){}
			public AddressProperty(Contacts.ContactRecord.AddressPropertyRecord record):base(record){}
			
			public AddressProperty(string name)
			{
				Record.name=name;
			}

			public string Country
			{
				get
				{
					return Record.country;
				}
				set
				{
					Record.country=value;
				}
			}
			public string Province
			{
				get
				{
					return Record.state;
				}
				set
				{
					Record.state=value;
				}
			}
			public string City
			{
				get
				{
					return Record.city;
				}
				set
				{
					Record.city=value;
				}
			}
			public string SubLocality
			{
				get
				{
					return Record.sublocality;
				}
				set
				{
					Record.sublocality=value;
				}
			}
			public string Street
			{
				get
				{
					return Record.street;
				}
				set
				{
					Record.street=value;
				}
			}

			public string Address
			{
				get
				{
					return Record.address;
				}
				set
				{
					Record.address=value;
				}
			}

			public string PostalCode
			{
				get
				{
					return Record.postcode;
				}
				set
				{
					Record.postcode=value;
				}
			}

			public string POBox
			{
				get
				{
					return Record.pobox;
				}
				set
				{
					Record.pobox=value;
				}
			}

			public string ExtendedData
			{
				get
				{
					return Record.extendedData;
				}
				set
				{
					Record.extendedData=value;
				}
			}
			public string CountryCode
			{
				get
				{
					return Record.countrycode;
				}
				set
				{
					Record.countrycode=value;
				}
			}
		}
		internal class OrganizationProperty:NamedProperty<Contacts.ContactRecord.OrganizationPropertyRecord>,IOrganizationProperty 
		{
			public OrganizationProperty(){}
			public OrganizationProperty(Contacts.ContactRecord.OrganizationPropertyRecord record):base(record){}
			public OrganizationProperty(string name, string company,string title)
			{
				Record.name=name;
				Record.company=company;
				Record.title=title;
			}

			/// <summary>
			/// Constructor used when loading from the record's fixed columns; the three-argument
			/// form leaves department unset.
			/// </summary>
			public OrganizationProperty(string name, string department, string company,string jobtitle)
			{
				Record.name=name;
				Record.department=department;
				Record.company=company;
				Record.title=jobtitle;
			}


			public string Company 
			{ 
				get
				{
					return Record.company;
				}
				set
				{
					Record.company=value;
				}
			}
			public string Department 
			{ 
				get
				{
					return Record.department;
				}
				set
				{
					Record.department=value;
				}
			}
			public string Job 
			{ 
				get
				{
					return Record.job;
				}
				set
				{
					Record.job=value;
				}
			}
			public string Title  
			{ 
				get
				{
					return Record.title;
				}
				set
				{
					Record.title=value;
				}
			}
			public string Symbol  
			{ 
				get
				{
					return Record.symbol;
				}
				set
				{
					Record.symbol=value;
				}
			}
			public string CompanyPronunciation  
			{ 
				get
				{
					return Record.pronunciation;
				}
				set
				{
					Record.pronunciation=value;
				}
			}
			public string OfficeLocation  
			{ 
				get
				{
					return Record.officelocation;
				}
				set
				{
					Record.officelocation=value;
				}
			}
		}
		internal class DateProperty:NamedProperty<Contacts.ContactRecord.DatePropertyRecord>,IContactDateProperty 
		{
			public DateProperty(){}
			/// <summary>
			/// Sets Record directly instead of chaining to the record-taking base constructor; the
			/// effect on Record is the same.
			/// </summary>
			public DateProperty(Contacts.ContactRecord.DatePropertyRecord record)
			{
				Record=record;
			}
			public DateProperty(string name, DateTime value)
			{
				Record.name=name;
				Record.value=value;
			}
			public DateTime Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value=value;
				}
			}
			/// <summary>
			/// Kept only on this object and not in the record, so Assign and Clone do not copy it
			/// and a cloned date reports false.
			/// </summary>
			bool isBirthDay;
			public bool IsBirthDay
			{
				get
				{
					return isBirthDay;
				}
				set
				{
					isBirthDay=value;
				}
			}
		}
		#endregion

		#region basic propertylist types
		/// <summary>
		/// Generic base list. T is the concrete entry type and TI the interface exposed to callers;
		/// T needs a public parameterless constructor so that Add() can create entries.
		/// </summary>
		internal class PropertyList<T,TI>:DataItemList<T,TI>,IContactPropertyList<TI> where T:class,IDataItem,TI,new() where TI:class,IContactProperty
		{

			protected Contact owner;
			public PropertyList(){}
			public PropertyList(Contact owner):this()
			{
				this.owner=owner;
			}
			/// <summary>
			/// Copy constructor. Each source item must implement ICloneable, so the new list holds
			/// clones and never shares instances with the source. AcceptChanges at the end makes
			/// the copy start unchanged.
			/// </summary>
			public PropertyList(System.Collections.Generic.IEnumerable<TI> collection):this()
			{
				foreach(TI item in collection)
				{
					TI clone=(TI)((ICloneable)item).Clone();
					this.Add(clone);
				}
				AcceptChanges();
			}

			/// <summary>
			/// Creates a default entry, adds it through the virtual Add(T) so subclass overrides
			/// such as the group owner assignment still run, and returns it for the caller to fill
			/// in.
			/// </summary>
			public virtual T Add()
			{
				T item=new T();
				Add(item);
				return item;
			}
			TI IContactPropertyList<TI>.Add()
			{
				return Add();
			}

			TI IContactPropertyList<TI>.Find(int id)
			{
				return Find(id);
			}

			IIntIdKeyDataItem IContactPropertyCollection.Find(int id)
			{
				return Find(id) as IIntIdKeyDataItem;
			}

			/// <summary>
			/// Linear scan that returns the first entry with a matching Id, or null. With duplicate
			/// ids, later entries cannot be reached this way.
			/// </summary>
			public T Find(int id)
			{
				foreach(T item in this)
				{
					if(item.Id==id)
						return item;
				}
				return null;
			}
		}
		internal class GroupPropertyList:PropertyList<GroupProperty,IContactGroupProperty>,IContactGroupPropertyList
		{
			IContactGroupProperty IContactGroupPropertyList.Find(int id)
			{
				return Find(id);
			}
			public GroupPropertyList(Contact owner):base(owner){}

			/// <summary>
			/// Attaches the owning contact before insertion so that GroupProperty.Name can resolve
			/// the group.
			/// </summary>
			public override void Add (GroupProperty item)
			{
				item.owner =owner;
				base.Add (item);
			}

			#region IContactGroupList Members
			public IContactGroupProperty Add(int groupid)
			{
				// Passes owner through the constructor, so calling base.Add directly still leaves
				// the property with its owner.
				GroupProperty property=new GroupProperty(owner);
				property.GroupId=groupid;
				base.Add(property);
				return property;
			}

			/// <summary>
			/// Linear scan by group id. It lets callers avoid adding the same group twice, which
			/// Add(int) does not check for.
			/// </summary>
			public bool Contains(int groupid)
			{
				foreach(GroupProperty item in this)
				{
					if(item.GroupId==groupid)
						return true;
				}
				return false;
			}
			#endregion
		}
		internal class NamedPropertyList<T,TI>:PropertyList<T,TI> ,INamedPropertyList<TI> where T:class,TI,new() where TI:class,INamedProperty
		{
			/// <summary>
			/// Compares names with string ==, which is ordinal and case-sensitive, and returns the
			/// first match or null.
			/// </summary>
			public TI FindByName(string name)
			{
				foreach(T item in this)
				{
					if(item.Name==name)
						return item;
				}
				return null;
			}

			public TI Add(string name)
			{
				TI item=Add();
				item.Name=name;
				return item;
			}
			/// <summary>
			/// Label ids are kept as decimal strings, so Add(3) creates an entry named "3" and
			/// FindByName("3") finds it.
			/// </summary>
			public TI Add(int labelId)
			{
				return Add(labelId.ToString());
			}

			#region INamedPropertyList Members

			TI INamedPropertyList<TI>.Add(string name)
			{
				return Add(name);
			}

			TI INamedPropertyList<TI>.Add(int labelId)
			{
				return Add(labelId);
			}


			#endregion
		}

		internal class NormalPropertyList<T,TI>:NamedPropertyList<T,TI> where T:class,TI,new() where TI:class,IContactNormalProperty
		{
			/// <summary>
			/// The entry is added through Add(name) first and its value is set afterwards on the
			/// instance already in the list.
			/// </summary>
			public TI Add(string name,string value)
			{
				TI item=Add(name);
				item.Value=value;
				return item;
			}

			public TI Add(int labelId,string value)
			{
				return Add(labelId.ToString(),value);
			}
		}

		internal class NormalPropertyList:NormalPropertyList<NormalProperty,IContactNormalProperty>,IContactNormalPropertyList
		{
			IContactNormalProperty IContactNormalPropertyList.Find(int id)
			{
				return Find(id);
			}

		}

		internal class IMPropertyList:NormalPropertyList<IMAddressProperty,IContactIMProperty>,IContactIMPropertyList
		{
			IContactIMProperty IContactIMPropertyList.Find(int id)
			{
				return Find(id);
			}
			/// <summary>
			/// The UpdateId methods in these lists give the first entry with oldid the id newid and
			/// do nothing when no entry has oldid. They do not check whether newid is already used.
			/// </summary>
			public void UpdateId(int oldid, int newid)
			{
				IMAddressProperty item=Find(oldid);
				if(item!=null)
					item.Id=newid;
			}
		}

		internal class AddressPropertyList:NamedPropertyList<AddressProperty,IAddressProperty>,IContactAddressPropertyList
		{
			IAddressProperty IContactAddressPropertyList.Find(int id)
			{
				return Find(id);
			}
			public void UpdateId(int oldid, int newid)
			{
				AddressProperty item=Find(oldid);
				if(item!=null)
					item.Id=newid;
			}
		}

		internal class StringPropertyList:PropertyList<StringProperty,IContactStringProperty>,IContactStringPropertyList
		{
			IContactStringProperty IContactStringPropertyList.Find(int id)
			{
				return Find(id);
			}
			#region IContactStringPropertyList Members

			/// <summary>
			/// Builds the property from the value and adds it through base.Add; the returned
			/// property is the same instance that now sits in the list.
			/// </summary>
			public IContactStringProperty Add(string value)
			{
				StringProperty property=new StringProperty(value);
				base.Add(property);
				return property;
			}

			public void UpdateId(int oldid, int newid)
			{
				StringProperty item=Find(oldid);
				if(item!=null)
					item.Id=newid;
			}
			#endregion
		}

		internal class OrganizationPropertyList:NamedPropertyList<OrganizationProperty,IOrganizationProperty>,IContactOrganizationPropertyList
		{
			IOrganizationProperty IContactOrganizationPropertyList.Find(int id)
			{
				return Find(id);
			}
			#region IContactOrganizationList Members

			/// <summary>
			/// Uses the three-argument constructor, so department stays unset; Add(int, ...)
			/// forwards the label id as its decimal string.
			/// </summary>
			public IOrganizationProperty Add(string name, string company,string title)
			{
				OrganizationProperty property=new OrganizationProperty(name,company,title);
				base.Add(property);
				return property;
			}

			public IOrganizationProperty Add(int labelId, string company,string title)
			{
				return Add(labelId.ToString(),company,title);
			}

			public void UpdateId(int oldid, int newid)
			{
				OrganizationProperty item=Find(oldid);
				if(item!=null)
					item.Id=newid;
			}

			#endregion
		}

		internal class DatePropertyList:NamedPropertyList<DateProperty,IContactDateProperty>,IContactDatePropertyList
		{
			IContactDateProperty IContactDatePropertyList.Find(int id)
			{
				return Find(id);
			}
			#region IContactDateList Members

			/// <summary>
			/// Creates and inserts a named date in one step. IsBirthDay stays false unless it is
			/// set on the returned property afterwards.
			/// </summary>
			public IContactDateProperty Add(string name, DateTime value)
			{
				IContactDateProperty property=new DateProperty(name,value);
				base.Add(property);
				return property;
			}

			public IContactDateProperty Add(int labelId, DateTime value)
			{
				return Add(labelId.ToString(),value);
			}

			public void UpdateId(int oldid, int newid)
			{
				DateProperty item=Find(oldid);
				if(item!=null)
					item.Id=newid;
			}

			#endregion
		}
		#endregion
		#endregion
	}
}
