/*
 * Classifies an iOS device by family, with Unknown as the zero default.
 */
namespace ZALRELIN.Device.IOS
{
    public enum IOSDeviceClassType
    {
        Unknown,
        iPhone,
        iPod,
        iPad,
        iTV,
        iWatch
    }
}
