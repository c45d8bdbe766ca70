/*
 * Holds an instant-messaging entry as two strings on top of the base label, type and contact link:
 * the account under the node's user key and the service under its service key. Value and the
 * Account sub-property share the account field. Sub-property kinds other than Account and Service
 * give null on read and false on edit.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class IMProperty : Property, IStringProperty, IProperty
        {
            private string m_Value; // user_name

            private string service;

            public IMProperty(PropertyId id) : base(id) { }

            public IMProperty(string key, NSDictionary node) : base(key, node) { }

            public string Value
            {
                get { return m_Value; }
                set { m_Value = value; }
            }

            protected override void OnParseNode(NSDictionary node)
            {
                base.OnParseNode(node);
                m_Value = node.TryGetString("user");
                service = node.TryGetString("service");
            }

            protected override NSDictionary OnGetNode()
            {
                NSDictionary node = base.OnGetNode();
                node.TrySetNotNullString("user", m_Value);
                node.TrySetNotNullString("service", service);

                return node;
            }

            /// <summary>
            /// Each call returns a new SubProperty holding the current value. Editing it has no
            /// effect until it comes back through EditSubProperty.
            /// </summary>
            protected override SubProperty OnGetSubProperty(SubPropertyKind kind)
            {
                SubProperty retValue = null;
                switch (kind)
                {
                    case SubPropertyKind.Account:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = m_Value;
                        break;
                    case SubPropertyKind.Service:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = service;
                        break;
                }

                return retValue;
            }

            /// <summary>
            /// Account writes the same field as Value. Deleting either kind goes through here with
            /// string.Empty, which sets the field to an empty string.
            /// </summary>
            protected override bool OnEditSubProperty(SubPropertyKind kind, string value)
            {
                bool result = true;
                switch (kind)
                {
                    case SubPropertyKind.Account:
                        m_Value = value;
                        break;
                    case SubPropertyKind.Service:
                        service = value;
                        break;
                    default:
                        result = false;
                        break;

                }
                return result;
            }
        }
    }
}
