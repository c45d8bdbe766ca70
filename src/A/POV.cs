using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
     /// <summary>
     /// A read-only query subset of OOV, keyed by 64-bit identifiers.
     /// </summary>
     interface POV
    {
        NVV.MediaRecord I(Int64 I);

        System.Collections.Generic.ICollection<NVV.MediaRecord> Z(MediaCategoryType I);

        System.Collections.Generic.ICollection<VMV.BMV> DL();

        System.Collections.Generic.ICollection<Int64> LL(Int64 I);
    }
}
