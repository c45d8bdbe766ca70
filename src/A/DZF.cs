/*
 * A change entry with no item: HC calls CB on the database and counts any result of zero or more
 * as success.
 */
using B;

namespace A
{
    internal class DZF : BZF
    {
        private UYF device;

        public DZF( UYF device, ZALRELIN.Device.SyncItemCompletedHandler callback, object state )
            : base( null, callback, state )
        {
            this.device = device;
        }

        public override bool HC( GWB database )
        {
            base.WF = ( database.CB() >= 0 );
            return ( base.WF );
        }
    }
}
