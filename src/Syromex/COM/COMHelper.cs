using System;
using System.Runtime.InteropServices;

namespace Syromex.COM
{
    /// <summary>
    /// Releases server objects, whatever their kind.
    /// </summary>
    public static class COMHelper
    {
        /// <summary>
        /// Releases the object: the runtime's reference of a COM object, otherwise Dispose when
        /// it has one. Null is allowed.
        /// </summary>
        public static void DisposeComObject(object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
                return;
            }
            IDisposable disposable = obj as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
