/*
 * Wraps a Core Foundation data handle, giving its byte length and a type check, and converts
 * implicitly to and from raw IntPtr handles.
 */
using System;

namespace ZALRELIN.Device.IOS.COM
{
    public class CFData:CFType
    {
        public CFData():base()
        {
        }

        public CFData(IntPtr Data) : base(Data) { }

        public int Length()
        {
        return CFLibrary.CFDataGetLength(m_handle);
        }

        public bool isData()
        {
            // True only when the handle's type ID equals this fixed value.
            return (CFLibrary.CFGetTypeID(m_handle) == 19);
        }

        public static implicit operator CFData(IntPtr value)
        {
            return new CFData(value);
        }

        public static implicit operator IntPtr(CFData value)
        {
            return value.m_handle;
        }
    }// class
}
