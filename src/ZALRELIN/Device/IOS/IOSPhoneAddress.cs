/*
 * Unchangeable IPhoneAddress holding an address and a contact name, built from or turned back into
 * a PhoneAddress record.
 */
namespace ZALRELIN.Device.IOS
{
    public class IOSPhoneAddress : IPhoneAddress
    {
        private string _address;
        private string _name;

        public IOSPhoneAddress(string address, string name)
        {
            _address = address;
            _name = name;
        }

        /// <summary>
        /// Copies both string fields out of the record; the record itself is not kept.
        /// </summary>
        public IOSPhoneAddress(PhoneAddress record)
            : this(record.address, record.contactName)
        {
        }

        public string Address
        {
            get { return _address; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Builds a new PhoneAddress on each read, so editing the returned object does not change
        /// this instance.
        /// </summary>
        public PhoneAddress Record
        {
            get
            {
                PhoneAddress iosAdd = new PhoneAddress();
                iosAdd.address = this._address;
                iosAdd.contactName = this._name;
                return iosAdd;
            }
        }
    }
}
