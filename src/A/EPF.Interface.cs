/*
 * Read-write contract for an int, two strings and a GPF.FPF value.
 */
using ZALRELIN.Device.IOS;

namespace A {
	internal interface EPF {
		int I {
			get;
			set;
		}

		string Z {
			get;
			set;
		}

		string EntityName {
			get;
			set;
		}

		GPF.FPF CB {
			get;
			set;
		}
	}
}
