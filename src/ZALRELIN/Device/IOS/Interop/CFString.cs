using System;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// A CFString. Made from text it is a new UTF-8 string the wrapper owns; ToString gives the
    /// text back (null for a zero handle).
    /// </summary>
    public class CFString : CFType
    {
        public CFString(string value)
            : base(value == null ? IntPtr.Zero : NativeMethods.CFStringCreateWithCString(IntPtr.Zero, value, NativeMethods.kCFStringEncodingUTF8))
        {
        }

        public CFString(IntPtr handle)
            : base(handle)
        {
        }

        public override string ToString()
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            int length = (int)NativeMethods.CFStringGetLength(handle);
            char[] chars = new char[length];
            if (length > 0)
            {
                NativeMethods.CFStringGetCharacters(handle, new CFRange(0, length), chars);
            }
            return new string(chars);
        }
    }
}
