/*
 * Declares a photo database error code and two thumbnail sizing modes.
 */
namespace ZALRELIN.Device.IOS
{
    public enum PhotoErrorCode
    {
        PhotoDBDamaged = 0x1001,
    }
}

namespace ZALRELIN.Device.IOS.Photos
{
    internal enum ThumbSizeMode
    {
        Zoom,
        Adjust
    }
}
