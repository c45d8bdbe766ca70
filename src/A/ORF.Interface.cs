/*
 * Public aggregate of thirteen base interfaces plus three read-only properties.
 */
namespace A {
	public interface ORF : MXH, PRF, LXH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, OXH, VBI {
		NRF PDB {
			get;
		}

		bool QDB {
			get;
		}

		long MT {
			get;
		}
  }
}
