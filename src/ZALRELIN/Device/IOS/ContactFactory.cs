
/*
 * Provides a static GetInstance accessor for a contact database, which returns null.
 */
namespace ZALRELIN.Device.IOS
{
    public static class ContactFactory
    {
        public static IContactDB GetInstance()
        {
            return null;
        }
    }
}
