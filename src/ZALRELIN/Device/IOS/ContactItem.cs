/*
 * Plain pair of contact name and phone number, both starting as empty strings rather than null.
 */
namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 联系人项
    /// </summary>
    public class ContactItem
    {
        public string ContactName;
        public string ContactPhone;
        public ContactItem()
        {
            ContactName = string.Empty;
            ContactPhone = string.Empty;
        }
    }
}
