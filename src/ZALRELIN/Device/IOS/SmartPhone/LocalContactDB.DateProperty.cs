/*
 * Holds a date property of a contact, kept under the node's value key on top of the base label,
 * type and contact link.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class DateProperty : Property, IDateProperty, IProperty
        {
            private DateTime value;

            public DateProperty(PropertyId id) : base(id) { }

            public DateProperty(string key, NSDictionary node) : base(key, node) { }

            public DateTime Value
            {
                get { return this.value; }
                set { this.value = value; }
            }

            protected override void OnParseNode(NSDictionary node)
            {
                base.OnParseNode(node);
                if (node.ContainsKey("value"))
                {
                    // The stored value must be a DateTime or the cast throws. Without the key, the
                    // field stays DateTime.MinValue.
                    value = (DateTime)node["value"];
                }
            }

            protected override NSDictionary OnGetNode()
            {
                NSDictionary node = base.OnGetNode();
                // Always written, so an unset date is sent as DateTime.MinValue.
                node.TrySetValue("value", value);
                return node;
            }
        }
    }
}
