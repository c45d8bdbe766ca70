using System;
using System.Runtime.InteropServices;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// A CF property list (dictionary, array or value). A managed plist is carried over as binary
    /// plist data, in both directions.
    /// </summary>
    public class CFPropertyList : CFType
    {
        /// <summary>kCFPropertyListBinaryFormat_v1_0.</summary>
        private const int BinaryFormat = 200;

        public CFPropertyList(IntPtr handle)
            : base(handle)
        {
        }

        public CFPropertyList(NSDictionary dict)
            : base(FromBytes(PListHelper.ToPlist(dict)))
        {
        }

        public CFPropertyList(NSArray array)
            : base(FromBytes(PListHelper.ToPlist(array)))
        {
        }

        public CFPropertyList(NSPropertyList plist)
            : base(FromBytes(PListHelper.ToPlist(plist)))
        {
        }

        /// <summary>
        /// The managed copy of the list; null for a zero handle or a list CoreFoundation cannot
        /// serialize.
        /// </summary>
        public NSPropertyList ToDict()
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            IntPtr data = NativeMethods.CFPropertyListCreateData(IntPtr.Zero, handle, new IntPtr(BinaryFormat), IntPtr.Zero, IntPtr.Zero);
            if (data == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                byte[] bytes = new byte[NativeMethods.CFDataGetLength(data)];
                if (bytes.Length > 0)
                {
                    Marshal.Copy(NativeMethods.CFDataGetBytePtr(data), bytes, 0, bytes.Length);
                }
                return NSPropertyList.FromData(bytes);
            }
            finally
            {
                NativeMethods.CFRelease(data);
            }
        }

        private static IntPtr FromBytes(byte[] bytes)
        {
            IntPtr data = NativeMethods.CFDataCreate(IntPtr.Zero, bytes, new IntPtr(bytes.Length));
            if (data == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            try
            {
                return NativeMethods.CFPropertyListCreateWithData(IntPtr.Zero, data, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                NativeMethods.CFRelease(data);
            }
        }
    }
}
