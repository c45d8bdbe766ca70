using ZALRELIN.Data;
using ZALRELIN.Device;

using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    /// <summary>
    /// Attendee list of one event.
    /// </summary>
    internal class XBF : DataItemList<WBF, JKH>, KKH
    {
        /// <summary>
        /// Creates and appends an attendee without checking for duplicates.
        /// </summary>
        public JKH JB(string idStr, string r)
        {
            WBF attendee = new WBF(idStr, r);
            this.Add(attendee);
            return attendee;
        }

        JKH KKH.UD(int id)
        {
            return this.UD(id);
        }

        /// <summary>
        /// Linear scan that returns the first attendee with a matching WC, or null.
        /// </summary>
        public WBF UD(int id)
        {
            foreach (JKH item in this)
            {
                WBF attendee = item as WBF;
                if (attendee.WC == id)
                {
                    return attendee;
                }
            }
            return null;
        }

        void KKH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        JKH KKH.get_VL(int index)
        {
            return this[index];
        }
    }
}
