/*
 * Disposable contract with a read-only bool and list queries; CB is overloaded for YVF and JRF,
 * and DB maps a string to one BWF.AWF.
 */
using System;
using System.Collections.Generic;

namespace A {
	internal interface EWF : IDisposable {
    bool I {
      get;
    }

		int Z();
		IList<YVF.XVF> AB();
		IList<JRF.IRF> BB();
		IList<BWF.AWF> CB(YVF I);
		IList<MRF.LRF> CB(JRF I);
		BWF.AWF DB(string I);
  }
}
