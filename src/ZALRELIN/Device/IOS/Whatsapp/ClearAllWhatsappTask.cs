/*
 * Clears all WhatsApp data through the database's ClearAll when prepared, treating any
 * non-negative result, including zero, as success.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    internal class ClearAllWhatsappTask : SyncWhatsappAsyncTask
    {
        public ClearAllWhatsappTask(WhatsappManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {

        }

        public override bool Prepare(IWhatsappMsgDB whatsappdb)
        {
            IsSuccess = whatsappdb.ClearAll() >= 0;
            return IsSuccess;
        }
    }
}
