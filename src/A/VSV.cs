using System;

namespace A
{
     [Flags]
     public enum VSV
    {
         I = 0x00010000 + 1,
         Z = I + 1
	}
}
