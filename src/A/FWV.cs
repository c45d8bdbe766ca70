using System;
namespace A
{
	/// <summary>
	/// An iOS category item of a reminder.
	/// </summary>
	internal class FWV : XKQ<FWV.KWV>, AIP, IKQ, XJP
	{
		/// <summary>
		/// Constructs an instance of FWV type.
		/// </summary>
		/// 
		/// <param name="name">
		/// Category name.
		/// </param>
		public FWV(string name, string value)
		{
			// The id is random and never checked for uniqueness within the collection.
			QT.I = new System.Random(Guid.NewGuid().GetHashCode()).Next();
			QT.az = name;
			QT.Z = value;
		}
		
		public int NL
		{
			get
			{
				return QT.I;
			}
		}
		
		public string IB
		{
			get
			{
				return QT.az;
			}
			set
			{
				QT.az = value;
			}
		}
		
		public string RB
		{
			get
			{
				return QT.Z;
			}
			set
			{
				QT.Z = value;
			}
		}

		public class KWV : NKQ
		{
			public int I;
			public string az;
			public string Z;
		}
	}
}
