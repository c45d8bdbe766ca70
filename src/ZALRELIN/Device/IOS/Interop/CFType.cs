using System;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// A CoreFoundation object reference. A wrapper made from a handle owns that reference:
    /// Dispose releases it once. A wrapper converts to its handle where a native call wants one.
    /// </summary>
    public class CFType : IDisposable
    {
        /// <summary>
        /// The CFTypeRef; zero when there is none.
        /// </summary>
        protected internal IntPtr handle;

        public CFType()
        {
        }

        public CFType(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// The same reference as <see cref="handle"/>.
        /// </summary>
        internal IntPtr _Handle
        {
            get { return handle; }
            set { handle = value; }
        }

        /// <summary>
        /// The reference as it is passed to CoreFoundation and MobileDevice.
        /// </summary>
        public IntPtr typeRef
        {
            get { return handle; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the reference and clears the handle, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            IntPtr value = handle;
            handle = IntPtr.Zero;
            if (value != IntPtr.Zero)
            {
                NativeMethods.CFRelease(value);
            }
        }

        public static implicit operator IntPtr(CFType value)
        {
            return value == null ? IntPtr.Zero : value.handle;
        }
    }
}
