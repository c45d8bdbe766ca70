/*
 * Plain address and contact name record; both fields start empty rather than null.
 */
namespace ZALRELIN.Device.IOS
{
    public class PhoneAddress
    {
         public string address;
         public string contactName;

        public PhoneAddress()
        {
            address = string.Empty;
            contactName = string.Empty;
        }
    }
}
