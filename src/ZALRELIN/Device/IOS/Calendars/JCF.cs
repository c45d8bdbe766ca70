/*
 * Wraps either a calendar record or an event record as an HWD, with the given callback and
 * userData and null for the other base arguments.
 */
namespace ZALRELIN.Device.IOS.Calendars
{
    class JCF : HWD
    {
        public JCF(PBF calendar, DKK callback, object userData)
            : base(null, null, null, userData, callback, calendar)
        {
        }

        public JCF(SBF entry, DKK callback, object userData)
            : base(null, null, null, userData, callback, entry)
        {
        }
    }
}
