/*
 * Writes one VYF item's change into the database by calling BB, and reports success when BB
 * returns a positive count.
 */
using B;

namespace A
{
    internal class CZF: BZF, NGK
    {
        public CZF( VYF item, ZALRELIN.Device.SyncItemCompletedHandler callback, object state )
            : base( item, callback, state )
        {
        }
        
        public override bool HC( GWB database )
        {
            VYF item = this.VF;
            // A result of zero or below counts as failure. The outcome is stored in WF as well as
            // returned, so it can be read later.
            base.WF = ( database.BB( item ) > 0 );
            return ( base.WF );
        }

        public VYF VF
        {
            get { return ( GKG.I( base.VF ) ); }
        }

        public bool LB
        {
            get { return ( base.VF == JHK.HWB ); }
        }
    }
}
