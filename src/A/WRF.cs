using System;

namespace A {
	/// <summary>
	/// Represents the flags of a record.
	/// </summary>
	[Flags]
	public enum WRF {
		/// <summary>
		/// The two flags share bit 0x00010000, so combining them gives 0x00010003, and HasFlag(I)
		/// is also true for a value of just 0x00010000 plus bit 0x1.
		/// </summary>
		I = 0x00010001,

		Z = 0x00010002
	}
}
