/*
 * Two choices, AFC and AFC2, numbered 0 and 1.
 */
namespace ZALRELIN.Device.IOS
{
    public enum AFCTYPE
    {
        AFC,
        AFC2
    }
}
