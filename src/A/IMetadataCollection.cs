/*
 * A dictionary-like store keyed by MetadataKind with string values. It builds on the non-generic
 * ICollection, which supplies Count and CopyTo.
 */
using System.Collections;
namespace A {
    public interface IMetadataCollection : ICollection {
        ICollection Keys {
            get;
        }
        ICollection Values {
            get;
        }
        string this[MetadataKind key] {
            get;
            set;
        }
        /// <summary>
        /// Reports a missing key through its bool result, rather than through the value it returns.
        /// </summary>
        bool TryGetValue(MetadataKind key, out string value);
        void Add(MetadataKind kind, string value);
        bool Contains(MetadataKind key);
        IDictionaryEnumerator GetEnumerator();
        void Remove(MetadataKind key);
    }
}
