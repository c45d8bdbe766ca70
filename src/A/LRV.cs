using System;

namespace A
{
     /// <summary>
     /// A disposable source; the overloads of WL are selected by argument type, EIV or ZPV.
     /// </summary>
     interface LRV : IDisposable
    {
        Int32 Z();

        System.Collections.Generic.IList<EIV.YIV> DL();

        System.Collections.Generic.IList<ZPV.HPV> LL();

        System.Collections.Generic.IList<CIV.FIV> WL(EIV I);

        System.Collections.Generic.IList<EPV.YPV> WL(ZPV I);

        /// <summary>
        /// Looks up a single CIV.FIV entry by a string key.
        /// </summary>
        CIV.FIV QL(string I);

        Boolean I { get; }
	}
}
