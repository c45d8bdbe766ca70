/*
 * Holds one contact account's id, name, type, kind, add permission and UUID in plain settable
 * fields, and Clone returns a shallow MemberwiseClone copy. The name, type and sync fields are
 * protected. Sync has no setter, so only a subclass can change it.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	internal class ContactAccount : IContactAccount
	{
		protected string name;
		protected string type;
		protected int sync;

		int id;
		AccountKind kind;
		bool canAdd;
		string uuid;

		public ContactAccount()
		{
		}

		public ContactAccount(int id, string name, string type, AccountKind kind)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			this.kind = kind;
			// Only this constructor sets canAdd to true; the parameterless one leaves it false and
			// every other field at its default.
			this.canAdd = true;
		}

		public virtual object Clone()
		{
			return MemberwiseClone() as ContactAccount;
		}

		#region Member propertys
		public int ID
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public AccountKind Kind
		{
			get { return kind; }
			set { kind = value; }
		}

		public int Sync
		{
			get { return sync; }
		}

		public bool CanAdd
		{
			get { return canAdd; }
			set { canAdd = value; }
		}

		public string UUID
		{
			get { return uuid; }
			set { uuid = value; }
		}
		#endregion
	}

}
