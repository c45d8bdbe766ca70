/*
 * Declares SMS error codes; None, zero, is the only member.
 */
namespace ZALRELIN.Device.IOS
{
    public enum SMSErrorCode
    {
        None = 0x00000000,
    }
}
