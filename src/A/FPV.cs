using System;
using A;

namespace A
{
     /// <summary>
     /// Aggregates many contracts, so implementers must satisfy every base interface listed.
     /// </summary>
     public interface FPV : DNP, CPV, UXP, CXP, FXP, IKQ, WRN, WNP, RJP
    {
        KPV DF { get; }
        Boolean LF { get; }
        Int64 JT { get; }
	}
}
