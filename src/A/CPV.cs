using System;
using System.Runtime.CompilerServices;
using A;

namespace A
{
     /// <summary>
     /// A settable record contract adding many numeric, date and text fields to WNP.
     /// </summary>
     public interface CPV : WNP
    {
        String RK { get; set; }
        Boolean JK { get; set; }
        Int32 BK { get; set; }
        Int32 FK { get; set; }
        Int32 VK { get; set; }
        Int32 SK { get; set; }
        Int32 PK { get; set; }
        Int32 XK { get; set; }
        Int32 NK { get; set; }
        Int32 AK { get; set; }
        Int32 TK { get; set; }
        Int32 HK { get; set; }
        Int32 WK { get; set; }
        Int32 ZK { get; set; }
        Int32 GK { get; set; }
        Int32 YK { get; set; }
        DateTime IK { get; set; }
        Int32 CE { get; set; }
        DateTime UE { get; set; }
        DateTime EK { get; set; }
        DateTime KK { get; set; }
        Int32 DK { get; set; }
        Int32 LK { get; set; }
        Int32 CK { get; set; }
        Int32 UK { get; set; }
        String BT { get; set; }
        String MK { get; set; }
        /// <summary>
        /// QK and WF are getters only, so implementers derive them rather than accept assignments.
        /// </summary>
        Boolean QK { get; }
        UPV WF { get; }
	}
}
