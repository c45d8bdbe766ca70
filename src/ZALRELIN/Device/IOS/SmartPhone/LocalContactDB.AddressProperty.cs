/*
 * Carries a street-address property with six parts: street, state, city, country, country code and
 * postal code, each reachable as a SubPropertyKind. Parsing reads five of them from the device
 * node by key. OnGetNode writes them back onto the node the base Property prepares. Edits through
 * EditSubProperty change only the fields until the next OnGetNode.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class AddressProperty : Property
        {
            private string street;                  // sub property
            private string state;                   // sub property
            private string city;                    // sub property
            private string country;                 // sub property
            private string country_code;            // sub property
            private string zip;                     // sub property
            private string address = string.Empty;  // only for recover street
            private string neiborhoood = string.Empty; // only for recover street

            public AddressProperty(PropertyId id) : base(id) { }

            public AddressProperty(string key, NSDictionary node) : base(key, node) { }

            protected override void OnParseNode(NSDictionary node)
            {
                // The base parse runs first, so label and type are handled before the address
                // fields are read.
                base.OnParseNode(node);
                street = node.TryGetString("street");
                country = node.TryGetString("country");
                zip = node.TryGetString("postal code");
                state = node.TryGetString("state");
                city = node.TryGetString("city");

            }

            protected override NSDictionary OnGetNode()
            {
                // The base node already has the entity name, the contact link and the label and
                // type pair. The address keys are added to that same node, so keys not handled
                // here survive.
                NSDictionary node = base.OnGetNode();
                if (!string.IsNullOrEmpty(neiborhoood))
                {
                    node.TrySetNotNullString("street", street + "\n" + neiborhoood);
                }
                else
                {
                    node.TrySetNotNullString("street", street);
                }
                node.TrySetNotNullString("country", country);
                node.TrySetNotNullString("postal code", zip);
                node.TrySetNotNullString("state", state);
                node.TrySetNotNullString("city", city);
                return node;
            }

            /// <summary>
            /// Each call builds a new SubProperty tagged with this property's id and the kind,
            /// holding the field's current value; e.g. City on an address in Lyon gives a
            /// SubProperty whose Value is "Lyon". Kinds that are not address parts fall through and
            /// give null, which GetSubPropertys skips.
            /// </summary>
            protected override SubProperty OnGetSubProperty(SubPropertyKind kind)
            {
                SubProperty retValue = null;
                switch (kind)
                {
                    case SubPropertyKind.Country:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = country;
                        break;
                    case SubPropertyKind.State:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = state;
                        break;
                    case SubPropertyKind.City:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = city;
                        break;
                    case SubPropertyKind.Street:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = street;
                        break;
                    case SubPropertyKind.CountryCode:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = country_code;
                        break;
                    case SubPropertyKind.ZIP:
                        retValue = new SubProperty(this.Id, kind);
                        retValue.Value = zip;
                        break;
                }
                return retValue;
            }

            /// <summary>
            /// Only the field changes; the node picks it up the next time OnGetNode runs, which
            /// SendChanges triggers. Any other kind returns false. Because DeleteSubProperty edits
            /// to string.Empty, deleting such a kind also returns false.
            /// </summary>
            protected override bool OnEditSubProperty(SubPropertyKind kind, string value)
            {
                bool result = true;
                switch (kind)
                {
                    case SubPropertyKind.Country:
                        country = value;
                        break;
                    case SubPropertyKind.State:
                        state = value;
                        break;
                    case SubPropertyKind.City:
                        city = value;
                        break;
                    case SubPropertyKind.Street:
                        street = value;
                        break;
                    case SubPropertyKind.CountryCode:
                        country_code = value;
                        break;
                    case SubPropertyKind.ZIP:
                        zip = value;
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
