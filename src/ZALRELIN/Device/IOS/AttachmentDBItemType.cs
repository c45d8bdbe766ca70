/*
 * Three implicit values by declaration order: Text 0, GUID 1, Pieces 2.
 */
namespace ZALRELIN.Device.IOS {
  public enum AttachmentDBItemType {
    Text,
    GUID,
    Pieces,
  }
}
