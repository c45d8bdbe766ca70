/*
 * Wraps a Core Foundation array handle kept in the inherited m_handle. It can build the array from
 * raw pointers or adopt an existing handle, and it reads the count, looks up elements with a
 * bounds check and clears the array through CFLibrary.
 */
using System;
using ZALRELIN.Device.IOS.COM;

namespace ZALRELIN.Device.IOS.COM
{
    public class CFArray:CFType
    {
        public CFArray():base()
        {
        }

        public CFArray(IntPtr Number) : base(Number) { }

        /// <summary>
        /// IntPtr.Zero callbacks mean the array does not retain or release its elements. Any
        /// exception, including from a null values array, leaves the handle zero.
        /// </summary>
        public CFArray(IntPtr[] values) : base()
        {
        try
        {
        m_handle = CFLibrary.CFArrayCreate(IntPtr.Zero, values, values.Length, IntPtr.Zero);
        }
        catch
        {
        m_handle = IntPtr.Zero;
        }
        }

        public int GetCount
        {
        get
        {
        return CFLibrary.CFArrayGetCount(m_handle);
        }

        }

    
        public CFType GetValue(int index)
        {
        // An index at or past the count gives a wrapper with a zero handle, and Core Foundation is
        // not called.
        if (index >= this.GetCount)
        {
        return new CFType(IntPtr.Zero);
        }
        return new CFType(CFLibrary.CFArrayGetValueAtIndex(m_handle, index));
        }

        public bool RemoveAllValues()
        {
        try
        {
        CFLibrary.CFArrayRemoveAllValues (m_handle);
        return true;
        }
        catch
        {
        return false;
        }
        }
    }// class
}
