/*
 * Holds a handle to a Core Foundation property list, taken either from an existing pointer or
 * built by reading a file through CFLibrary calls. When reading a file, the path becomes a
 * CFString, then a Windows-style file URL, then a read stream that is parsed into a plist.
 * Implicit conversions let a pointer, a path string and the wrapper stand in for one another.
 */
using System;
using ZALRELIN;

namespace ZALRELIN.Device.IOS.COM {
    public class CFPropertyList : CFType {

        public CFPropertyList() { }
        public CFPropertyList(IntPtr PropertyList) : base(PropertyList) { }
        public CFPropertyList(string plistlocation) {
            IntPtr fileNameCFString = (IntPtr)(CFString)plistlocation;
            IntPtr url = CFLibrary.CFURLCreateWithFileSystemPath(IntPtr.Zero, fileNameCFString, (uint)CFURLPathStyle.kCFURLWindowsPathStyle, false);
            IntPtr readStream = CFLibrary.CFReadStreamCreateWithFile(IntPtr.Zero, url);
            if (!CFLibrary.CFReadStreamOpen(readStream)) {
                myHandle = IntPtr.Zero;
            }
            // The mutability option requests mutable containers and leaves, so nested values of
            // the parsed plist can be edited in place.
            IntPtr plist = CFLibrary.CFPropertyListCreateFromStream(IntPtr.Zero, readStream, 0, (uint)CFPropertyListMutabilityOptions.kCFPropertyListMutableContainersAndLeaves, 0, IntPtr.Zero);
            CFLibrary.CFReadStreamClose(readStream);
            // The stream is closed before the handle is stored, and the parse result replaces
            // whatever myHandle held.
            myHandle = plist;
        }

        public static implicit operator CFPropertyList(IntPtr value) {
            return new CFPropertyList(value);
        }
        public static implicit operator IntPtr(CFPropertyList value) {
            return value.myHandle;
        }
        public static implicit operator string(CFPropertyList value) {
            // Uses the inherited ToString of CFType.
            return value.ToString();
        }
        public static implicit operator CFPropertyList(string value) {
            return new CFPropertyList(value);
        }
    }
}
