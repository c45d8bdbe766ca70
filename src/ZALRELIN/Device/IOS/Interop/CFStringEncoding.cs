/*
 * Core Foundation string encoding identifiers, kept as their Core Foundation numeric values.
 */
namespace ZALRELIN.Device.IOS.Interop
{
    public enum CFStringEncoding
    {
        WindowsLatin1 = 1280,
        ISOLatin1 = 513,
        ASCII = 1536,
        UTF8 = 134217984,
        /// <summary>
        /// Shares 256 with UTF16, so both names mean one encoding.
        /// </summary>
        Unicode = 256,
        UTF16 = 256,
        UTF16BE = 268435712,
        UTF16LE = 335544576
    }
}
