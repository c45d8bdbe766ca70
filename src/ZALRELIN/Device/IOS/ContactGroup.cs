/*
 * Wraps a GroupRecord as a contact group owned by a ContactManager. Name, note, account name and
 * account type map straight onto the record, while member count, account id and store type live in
 * this object's own fields. The constructors tag the group with the manager's local account when
 * one exists. Save does not write at once: it builds a ContactSaveTask, hands it to the owner's
 * delayed-commit queue and returns that task to the caller.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
	internal class ContactGroup : DataItem<GroupRecord>, IContactGroup
	{
		private ContactManager owner;
		private int memberCount;
		private int accountId;

		private int storeType;

		#region Constructor
		internal ContactGroup(ContactManager owner)
		{
			this.owner = owner;

			ContactAccount account = owner.Accounts.LocalAccount;
			if (account != null)
			{
				accountId = account.ID;
				AccountName = account.Name;
				AccountType = account.Type;
			}
		}

		internal ContactGroup(ContactManager owner, string name)
			: this(owner)
		{
			Record.name = name;
		}

		internal ContactGroup(ContactManager owner, GroupRecord record)
		{
			this.owner = owner;
			// Record is set before the account lines because the AccountName and AccountType
			// setters write into it.
			Record = record;

			ContactAccount account = owner.Accounts.LocalAccount;
			if (account != null)
			{
				accountId = account.ID;
				AccountName = account.Name;
				AccountType = account.Type;
			}
		}

		#endregion

		#region IDataItem

		public object Clone()
		{
			// The copy goes through the name constructor, so it first takes the local account and
			// then has its id, member count and account name and type overwritten from this group.
			return new ContactGroup(owner, Name){Id = Id, MemberCount = memberCount, AccountName = AccountName, AccountType = AccountType};
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			// The task is only queued here and waits for the owner's commit; it is not started.
			owner.AddTaskDelayCommit(task);

			return task;
		}

		public AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			return new ContactSaveTask(this, completed, userState);
		}
		#endregion

		#region Properties
		public ContactManager Owner
		{
			get { return owner; }
		}

		internal int StoreType
		{
			get { return storeType; }
			set { storeType = value; }
		}
		#endregion

		#region IContactGroup property
		public string Key
		{
			get { return Record.Key; }
		}

		public ICollection<string> MemberIds
		{
			get { return Record.members; }
		}

		public ICollection<IContact> Members
		{
			get
			{
				int id = Id;
				List<IContact> ret = new List<IContact>();

				if(MemberIds != null)
				{
					foreach (string key in MemberIds)
					{
						// Each member id is parsed with int.Parse, so a key that is not numeric
						// throws FormatException.
						ret.Add(owner.Contacts.Find(int.Parse(key)));
					}
				}
				// An array is returned, so adding to or removing from the result through
				// ICollection throws NotSupportedException.
				return ret.ToArray();
			}
		}
		#endregion

		#region IAccount propertys
		public int Id
		{
			get { return Record.Id; }
			set { Record.Id = value; }
		}

		public string Name
		{
			get { return Record.name; }
			set { Record.name = value; }
		}

		public string Note
		{
			get { return Record.note; }
			set { Record.note = value; }
		}

		public string AccountName
		{
			get { return Record.accountname; }
			set { Record.accountname = value; }
		}

		public string AccountType
		{
			get { return Record.accounttype; }
			set { Record.accounttype = value; }
		}

		public int MemberCount
		{
			get { return memberCount; }
			set { memberCount = value; }
		}

		public int AccountId
		{
			get { return accountId; }
			set { accountId = value; }
		}
		#endregion

	}

}
