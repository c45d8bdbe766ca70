using System;
using System.Collections;
using System.Collections.Generic;

namespace A
{
     /// <summary>
     /// A DSV-keyed string map; it takes no generic parameters, so enumeration yields untyped
     /// entries.
     /// </summary>
     public interface UPV : ICollection, IEnumerable
    {
        ICollection Keys { get; }
        ICollection Values { get; }
        String this[DSV key] { get; set; }
        Boolean TryGetValue(DSV key, out String value);
        void Add(DSV kind, String value);
        Boolean Contains(DSV key);
        IDictionaryEnumerator GetEnumerator();
        void Remove(DSV key);
    }

    [Flags]
     public enum VJV : int
    {
         I = 0x00000001 + 0x00000100
	}
}
