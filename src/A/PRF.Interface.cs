/*
 * Public contract extending OXH with 29 properties: three strings, one bool, nineteen ints and
 * four DateTimes that can all be read and written, plus two read-only members, the bool TCB and
 * the QRF value RDB. ORF extends this interface, so any type implementing ORF must supply every
 * setter listed here.
 */
using System;

namespace A {
	public interface PRF : OXH {
		string BDB {
			get;
			set;
		}

		bool DDB {
			get;
			set;
		}

		int UCB {
			get;
			set;
		}

		int MDB {
			get;
			set;
		}

		int VCB {
			get;
			set;
		}

		int XCB {
			get;
			set;
		}

		int WCB {
			get;
			set;
		}

		int YCB {
			get;
			set;
		}

		int ZCB {
			get;
			set;
		}

		int EDB {
			get;
			set;
		}

		int FDB {
			get;
			set;
		}

		int GDB {
			get;
			set;
		}

		int SCB {
			get;
			set;
		}

		int HDB {
			get;
			set;
		}

		int IDB {
			get;
			set;
		}

		int JDB {
			get;
			set;
		}

		DateTime ADB {
			get;
			set;
		}

		int OCB {
			get;
			set;
		}

		DateTime PCB {
			get;
			set;
		}

		DateTime KDB {
			get;
			set;
		}

		DateTime LDB {
			get;
			set;
		}

		int QCB {
			get;
			set;
		}

		int RCB {
			get;
			set;
		}

		int NDB {
			get;
			set;
		}

		int ODB {
			get;
			set;
		}

		string CT {
			get;
			set;
		}

		string CDB {
			get;
			set;
		}

		bool TCB {
			get;
		}

		QRF RDB {
			get;
		}
	}
}
