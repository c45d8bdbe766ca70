/*
 * Wraps a Core Foundation string handle. It is either created from a .NET string, encoded as
 * NUL-terminated UTF-8 and passed to CFLibrary, or taken from an existing pointer. Implicit
 * conversions link it with IntPtr and string.
 */
using System;
using System.Text;

namespace ZALRELIN.Device.IOS.COM {
	//string encoding
    public enum CFStringEncoding : uint {
        Numberic = 2561,
        UTF8 = 0x08000100,
        UnicodeDefault = 12,
    }

    public sealed class CFString : CFType {
        public CFString() { }
        public CFString(string str) {
            // The appended NUL ends the C string that the creation call reads, so the full text is
            // kept.
            byte[] ascii = Encoding.UTF8.GetBytes(str + "\0");
            myHandle = CFLibrary.CFStringCreateWithCString(IntPtr.Zero, ascii, CFStringEncoding.UTF8);
        }
        public CFString(IntPtr myHandle) : base(myHandle) { }

        public bool isString() {
            // Compares the handle's type id against the fixed value 7.
            return (CFLibrary.CFGetTypeID(myHandle) == 7);
        }

        public static implicit operator CFString(IntPtr value) {
            return new CFString(value);
        }

        public static implicit operator IntPtr(CFString value) {
            return value.myHandle;
        }

        public static implicit operator string(CFString value) {
            return value.ToString();
        }

        public static implicit operator CFString(string value) {
            return new CFString(value);
        }
    }
}
