using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Handles a notice that a call is coming in on the device.
    /// </summary>
    public delegate void CallInEventHandler(object sender, EventArgs e);
}
