/*
 * Gives each sync record a string key and a property-list dictionary node, either new or taken
 * from a device record. Subclasses read their fields in OnParseKey and OnParseNode and write them
 * back in OnGetNode. The base OnGetNode returns the stored node, or lazily creates one tagged only
 * with the record entity name. ParseKey and ParseNode check and store their input before calling
 * the hook, so a hook can rely on the base state already being set.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public abstract class AbstractEntity : DataRecord
        {
            private NSDictionary node;
            private string key;
            private string recordEntityName;

            /// <summary>
            /// init a new node
            /// </summary>
            public AbstractEntity(string key, string recordEntityName)
            {
                // No node yet; the Node getter creates one on first use.
                this.node = null;
                this.key = key;
                this.recordEntityName = recordEntityName;
            }

            /// <summary>
            /// init a exist node
            /// </summary>
            public AbstractEntity(string key, NSDictionary node)
            {
                // The key is parsed before the node. ParseKey rejects a null or empty key, and
                // ParseNode a null node, with ArgumentNullException.
                this.ParseKey(key);
                this.ParseNode(node);
            }

            public string Key
            {
                get { return this.OnGetKey(); }
            }

            public NSDictionary Node
            {
                get { return this.OnGetNode(); }
            }

            public string RecordEntityName
            {
                get { return recordEntityName; }
            }

            public void ParseKey(string keyStr)
            {
                if (string.IsNullOrEmpty(keyStr))
                    throw new ArgumentNullException("keyStr");
                this.key = keyStr;
                this.OnParseKey(keyStr);
            }

            public void ParseNode(NSDictionary node)
            {
                if (node == null)
                    throw new ArgumentNullException("node");
                this.node = node;
                this.OnParseNode(node);
            }

            protected abstract void OnParseKey(string keyStr);

            protected abstract void OnParseNode(NSDictionary node);

            protected virtual string OnGetKey()
            {
                return key;
            }

            protected virtual NSDictionary OnGetNode()
            {
                if (node == null)
                {
                    node = new NSDictionary();
                    node.Add(ContactProtocols.RecordEntityNameKey, RecordEntityName);
                }
                return node;
            }

            /// <summary>
            /// Returns a braced GUID string, which serves as a temporary key until RemapIdentifiers
            /// replaces it with the device's key.
            /// </summary>
            public static string GeneralKey()
            {
                return "{" + Guid.NewGuid().ToString() + "}";
            }
        }
}
}
