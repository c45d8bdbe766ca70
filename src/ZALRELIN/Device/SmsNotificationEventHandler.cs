using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Handles a notice that the messages of the device changed.
    /// </summary>
    public delegate void SmsNotificationEventHandler(object sender, EventArgs e);
}
