/*
 * Declares a disposable contract whose members return Int32 counts, lists of NLV, XLV, SLV and
 * string, an Int64, two void operations and a Boolean property I.
 */
using System;
using A;

namespace A
{
     interface CSV : IDisposable
    {
        Int32 Z();

        System.Collections.Generic.IList<NLV> DL();

        System.Collections.Generic.IList<XLV> LL();

        System.Collections.Generic.IList<XLV> LL(YMV I);

        System.Collections.Generic.IList<SLV> WL(HMV I, string Z, bool DL);

        Int32 VL(ZMV I);

        Int32 QL(YMV I);

        Int32 BL(HMV I);

        Int32 OL();

        System.Collections.Generic.IList<string> PL();

        Int64 SL();

        void XL();

        void NL();

        Boolean I { get; }
	}
}
