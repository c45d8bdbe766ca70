/*
 * Wraps a contact or a group as a sync item, passing it with the caller's completion handler and
 * state to ZTB.
 */
namespace A
{
    using System.Runtime.CompilerServices;

    internal class OQF : ZTB
    {
        public OQF(QMF contact, ZALRELIN.Device.SyncItemCompletedHandler completed, object state) : base(null, null, null, state, completed, contact)
        {
        }

        public OQF(RMF group, ZALRELIN.Device.SyncItemCompletedHandler completed, object state) : base(null, null, null, state, completed, group)
        {
        }
    }
}
