/*
 * The alarm list of an event. SBF creates it empty and fills it through JB, giving one offset per
 * alarm.
 */
using ZALRELIN.Data;
using ZALRELIN.Device;

using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal class UBF : DataItemList<TBF, LKH>, MKH
    {
        /// <summary>
        /// Builds a TBF from the offset, adds it to this list and returns it.
        /// </summary>
        public LKH JB(long offset)
        {
            TBF alarm = new TBF(offset);
            this.Add(alarm);
            return alarm;
        }

        LKH MKH.UD(int id)
        {
            return this.UD(id);
        }

        /// <summary>
        /// A linear search that returns the first alarm whose WC matches, or null if none does.
        /// </summary>
        public TBF UD(int id)
        {
            foreach (LKH item in this)
            {
                TBF alarm = item as TBF;
                if (alarm.WC == id)
                {
                    return alarm;
                }
            }
            return null;
        }

        /// <summary>
        /// The explicit MKH members forward to the base list.
        /// </summary>
        void MKH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        LKH MKH.get_VL(int index)
        {
            return this[index];
        }
    }
}
