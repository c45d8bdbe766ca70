using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
     /// <summary>
     /// A disposable media source; the record queries are filtered by MediaCategoryType.
     /// </summary>
     interface OOV : IDisposable
    {
        Int32 Z(MediaCategoryType I);

        System.Collections.Generic.ICollection<NVV.MediaRecord> DL(MediaCategoryType I);

        System.Collections.Generic.ICollection<TIV.AIV> LL();

        System.Collections.Generic.ICollection<TIV.AIV> WL();

        System.Collections.Generic.ICollection<VMV.BMV> QL();

        VMV.BMV BL(Int64 I);

        /// <summary>
        /// Returns a set of 64-bit identifiers related to the given one.
        /// </summary>
        System.Collections.Generic.ICollection<Int64> VL(Int64 I);

        Int64 OL();

        NVV.MediaRecord PL(Int64 I);

        /// <summary>
        /// Exposes a POV view that covers a subset of these queries.
        /// </summary>
        POV SL();

        Boolean I { get; }

    }

}
