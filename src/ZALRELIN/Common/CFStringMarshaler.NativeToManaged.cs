using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
    public sealed partial class CFStringMarshaler
    {
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFStringGetLength")]
        private static extern IntPtr CFStringGetLength(IntPtr theString);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFStringGetCharacters", CharSet = CharSet.Unicode)]
        private static extern void CFStringGetCharacters(IntPtr theString, IntPtr location, IntPtr length, [Out] char[] buffer);

        /// <summary>
        /// The text of a CFStringRef; null for a null pointer. The native string is not released.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }
            int length = (int)CFStringGetLength(pNativeData);
            char[] chars = new char[length];
            if (length > 0)
            {
                // CFRange is passed by value as its two CFIndex members.
                CFStringGetCharacters(pNativeData, IntPtr.Zero, new IntPtr(length), chars);
            }
            return new string(chars);
        }
    }
}
