using System;

namespace A
{
     /// <summary>
     /// Combines IKQ and XJP and adds a settable NL count.
     /// </summary>
     interface FSV : IKQ, XJP
    {
        Int32 NL { get; set; }
	}
}
