/*
 * Carries the item about to be sent to cancelable handlers, together with the initial cancel flag
 * passed to the base CancelEventArgs.
 */
using System.ComponentModel;
using System.Security.Cryptography;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class SendItemCancelEventArgs : CancelEventArgs
    {
        ISendItem sendItem;

        public SendItemCancelEventArgs( ISendItem item, bool cancel )
            : base( cancel )
        {
            sendItem = item;
        }

        public ISendItem SendItem
        {
            get { return this.sendItem; }
        }
    }
}
