/*
 * Wraps a second native object from iMobileDevice.dylib through the handle in mp_ptr, created and
 * released via IOSFactory the same way as iTunesCDB. ParseSD loads a buffer, AddMediaToSD and
 * DelMediaToSD edit entries by path, and WriteiTunesSDSize then WriteiTunesSD serialize the
 * result.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    public class iTunesSD
    {
        private IntPtr mp_ptr;

        public iTunesSD()
        {
            this.mp_ptr = IOSFactory.CreateObjectPtr(typeof(iTunesSD));
        }

        public void Release()
        {
            IOSFactory.ReleaseObj(typeof(iTunesSD), this.mp_ptr);
            this.mp_ptr = IntPtr.Zero;
        }

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ParseSD", ExactSpelling = true)]
        public static extern int ParseSD(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, long	size);

        /// <summary>
        /// size is a long here, a 64-bit native argument, unlike the int sizes used by iTunesCDB.
        /// </summary>
        public int ParseSD(byte[] buffer, long size)
        {
            return ParseSD(this.mp_ptr, buffer, size);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddMediaToSD", ExactSpelling = true)]
        public static extern int AddMediaToSD(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// path is marshalled as LPStr, a null-terminated char string, rather than the BSTR that
        /// iTunesCDB uses for names.
        /// </summary>
        public int AddMediaToSD(string path)
        {
            return AddMediaToSD(this.mp_ptr, path);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "DelMediaToSD", ExactSpelling = true)]
        public static extern int DelMediaToSD(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string path);

        public int DelMediaToSD(string path)
        {
            return DelMediaToSD(this.mp_ptr, path);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "WriteiTunesSDSize", ExactSpelling = true)]
        public static extern int WriteiTunesSDSize(IntPtr handle, out long size);

        /// <summary>
        /// size reports the byte count to allocate for the buffer that WriteiTunesSD fills.
        /// </summary>
        public int WriteiTunesSDSize(out long size)
        {
            return WriteiTunesSDSize(this.mp_ptr, out size);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "WriteiTunesSD", ExactSpelling = true)]
        public static extern int WriteiTunesSD(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, long size);

        public int WriteiTunesSD(byte[] buffer, long size)
        {
            return WriteiTunesSD(this.mp_ptr, buffer, size);
        }




    }
}
