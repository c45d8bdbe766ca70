/*
 * Abstract base for the changes that EZF applies one by one. Each subclass writes itself into a
 * GWB database through HC and reports whether that worked.
 */
using B;

namespace A
{
    internal abstract class BZF : ZTB
    {
        public abstract bool HC( GWB database );

        public BZF( FWH item, ZALRELIN.Device.SyncItemCompletedHandler callback, object state )
            : base( ( USK )null, null, ( ZALRELIN.Device.SyncCompletedHandler )null, state, callback, item )
        {
        }
    }
}
