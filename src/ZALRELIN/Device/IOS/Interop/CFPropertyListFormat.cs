/*
 * Property list serialization formats, numbered as Core Foundation's own constants.
 */
namespace ZALRELIN.Device.IOS.Interop
{
    public enum CFPropertyListFormat
    {
        OpenStepFormat = 1,
        XMLFormat      = 100,
        BinaryFormat   = 200
    }
}
