/*
 * Two explicit codes, Media 0 and Photo 1, which stay fixed if members are reordered.
 */
namespace ZALRELIN.Device.IOS.COM {
  public enum AirTraffType {
    Media = 0,
    Photo = 1,
  }
}
