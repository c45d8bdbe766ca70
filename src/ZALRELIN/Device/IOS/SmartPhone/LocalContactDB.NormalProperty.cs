/*
 * Holds one string value under the node's value key, on top of the base label, type and contact
 * link. ParseRecord uses it for URL, phone number, email and related-name records. It adds no
 * sub-properties, so the base hooks answer null and false.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class NormalProperty : Property, IStringProperty, IProperty
        {
            private string value;

            public NormalProperty(PropertyId id) : base(id) { }

            public NormalProperty(string key, NSDictionary node) : base(key, node) { }

            public string Value
            {
                get { return this.value; }
                set { this.value = value; }
            }

            protected override void OnParseNode(NSDictionary node)
            {
                base.OnParseNode(node);
                // Without the key, the value stays null.
                if (node.ContainsKey("value"))
                {
                    value = node.TryGetString("value");
                }
            }

            protected override NSDictionary OnGetNode()
            {
                NSDictionary node = base.OnGetNode();
                node.TrySetNotNullString("value", value);
                return node;
             }
        }
    }
}
