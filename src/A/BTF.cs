/*
 * Disposable contract: a read-only bool, then methods returning int, long or lists. BB has two
 * overloads, with and without an AYF, and JB and KB return nothing.
 */
using System;
using System.Collections.Generic;

namespace A {
  internal interface BTF : IDisposable {
    bool I {
      get;
    }

    int Z();
    IList<AWB> AB();
    IList<ZVB> BB();
    IList<ZVB> BB(AYF I);
    IList<YVB> CB(XXF I, string Z, bool AB);
    int DB(AYF I);
		int EB(XXF I);
		int FB(YXF I);
		int GB();
		IList<string> HB();
		long IB();
		void JB();
    void KB();
  }
}
