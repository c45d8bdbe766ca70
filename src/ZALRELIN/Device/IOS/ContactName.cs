using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS
{
	public struct ContactName
	{
		private string _First;
		private string _Middle;
		private string _Last;
		private const int SM_DBCSENABLED = 42;
		
		/// <summary>
		/// Chains with an empty middle name, so Full takes the two-part path.
		/// </summary>
		public ContactName (string firstName, string lastName)
		 : this(firstName, string.Empty, lastName)
		{
		}

		public ContactName (string firstName, string middleName, string lastName)
		{
			_First = firstName;
			_Middle = middleName;
			_Last = lastName;
		}
		
		public string First
		{
			get { return _First; }
			set { _First = value;}
		}
		
		public string Middle
		{
			get { return _Middle; }
			set { _Middle = value;}
		}
		
		public string Last
		{
			get { return _Last; }
			set { _Last = value; }
		}
		
		public string Full
		{
			get {
				// With a middle name the order stays given-first whatever the system reports; Trim
				// drops the edge spaces left by an empty or null part.
				if (!string.IsNullOrEmpty(Middle))
					return string.Format("{0} {1} {2}", First, Middle, Last).Trim();
				
				// Queried on every read of Full that has no middle name, so a nonzero result puts
				// the family name first, e.g. "Tanaka Ken".
				bool dbcs = GetSystemMetrics(ContactName.SM_DBCSENABLED) != 0;
				if (dbcs)
					return string.Format("{0} {1}", Last, First).Trim();
				
				return string.Format("{0} {1}", First, Last).Trim();
			}
		}
		/// <summary>
		/// The name to show for a contact: the full name it was given when there is one, else its
		/// name parts in the order <see cref="Full"/> puts them, with the prefix before and the
		/// suffix after, e.g. "Dr. John A Smith Jr.". Empty parts are left out.
		/// </summary>
		public static string GetFullName(string fullName, string firstName, string middleName, string lastName, string prefix, string suffix)
		{
			if (!string.IsNullOrEmpty(fullName))
				return fullName;

			string name = new ContactName(firstName, middleName, lastName).Full;
			if (!string.IsNullOrEmpty(prefix))
				name = (prefix + " " + name).Trim();
			if (!string.IsNullOrEmpty(suffix))
				name = (name + " " + suffix).Trim();
			return name;
		}

		#pragma warning disable
		[DllImport ("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint="GetSystemMetrics", ExactSpelling=true, CharSet=CharSet.Auto)]
        static extern int GetSystemMetrics (int which);
	   	#pragma warning restore
    }
}
