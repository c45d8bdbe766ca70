/*
 * Turns a native dictionary pointer into a Dictionary<string, string> by pulling key/value pairs
 * through CFDictionaryLibrary.Next until it stops returning 0, then always calls EndEnumeration on
 * the same pointer. The runtime gets the single shared instance through GetInstance. Only the
 * native-to-managed direction builds a result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZALRELIN.Common.Interop;

namespace ZALRELIN.Common
{
    /// <summary>
    /// 将CFDictionaryRef转换为Dictionary
    /// 
    /// 备忘：
    /// 1. 选择值类型为string
    /// 
    /// 用法为：
    /// Dictionary&lt;string, string&gt;属性上加入[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(CFDictionaryMarshaler))]
    /// </summary>
    public sealed class CFDictionaryMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Created lazily by GetInstance and then reused for every later request.
        /// </summary>
        private static CFDictionaryMarshaler _instance;

        public CFDictionaryMarshaler()
        {

        }

        #region ICustomMarshaler 成员

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }

            //暂时不需要
            return IntPtr.Zero;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // A null native pointer gives a null result, and no enumeration is started or ended.
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }

            Dictionary<string, string> one = new Dictionary<string, string>();

            try
            {
                // Each call hands back the next pair through the out parameters. A return value
                // other than 0 ends the loop.
                while (CFDictionaryLibrary.Next(pNativeData, out string key, out string val) == 0)
                {
                    // The first empty or null key, or null value, stops collection. Any pairs
                    // after it are dropped.
                    if (!string.IsNullOrEmpty(key) && val != null)
                    {
                        // Dictionary.Add throws on a duplicate key. The catch below then returns
                        // the pairs gathered so far.
                        one.Add(key, val);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so callers get a partial dictionary instead of an
                // exception.
                Trace.WriteLine("CFDictionaryMarshaler MarshalNativeToManaged exception:" + ex.Message);
            }
            finally
            {
                // Runs on every exit from the try, so enumeration on this pointer is always ended.
                CFDictionaryLibrary.EndEnumeration(pNativeData);
            }

            return one;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {

        }

        public void CleanUpManagedData(object managedObj)
        {

        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        #endregion

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_instance == null)
            {
                _instance = new CFDictionaryMarshaler();
            }
            return _instance;
        }
    }
}
