using System;
using System.Drawing;

namespace A
{
     /// <summary>
     /// A read-only view; every member is a getter, so consumers cannot alter state.
     /// </summary>
     public interface DJV
    {
        UMV WC { get; }
        String QC { get; }
        String LC { get; }
        String VC { get; }
        String OC { get; }
        String PC { get; }
        String SC { get; }
        /// <summary>
        /// Returns a System.Drawing Color, tying implementers to the System.Drawing assembly.
        /// </summary>
        Color XC { get; }
        Boolean AC { get; }
        Boolean TC { get; }
        String ZC { get; }
        String UF { get; }
        Boolean NC { get; }
        Boolean FC { get; }
        String GC { get; }
        /// <summary>
        /// A duration exposed as a TimeSpan instead of a raw count.
        /// </summary>
        TimeSpan YC { get; }
        Boolean IC { get; }
        Boolean RC { get; }
        Boolean MC { get; }
        Boolean JC { get; }
        Boolean HC { get; }
        String EC { get; }
	}
}
