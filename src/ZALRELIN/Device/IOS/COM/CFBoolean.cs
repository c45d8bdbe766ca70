/*
 * Wraps a Core Foundation boolean handle and adds nothing to the CFType constructors.
 */
using System;
using ZALRELIN.Device.IOS.COM;

namespace ZALRELIN.Device.IOS.COM
{
    public class CFBoolean : CFType
    {
        public CFBoolean()
            : base()
        {
        }

        public CFBoolean(IntPtr handle)
            : base(handle)
        {
        }
    }// class
}
