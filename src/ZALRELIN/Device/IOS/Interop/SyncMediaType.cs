/*
 * Media categories for syncing: Media is zero, Photo one, Ringtone two.
 */
namespace ZALRELIN.Device.IOS.Interop
{
    public enum SyncMediaType
    {
        Media = 0x0,
        Photo,
        Ringtone
    }
}
