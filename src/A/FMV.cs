/*
 * Holds a count, a physical size and a flag, and fills the count and size from one Metrics value,
 * from the sum of two, or from the sum of an array. The single-value overload replaces the totals,
 * while the two-value and array overloads reset them to zero and add up every non-null part.
 */
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace A
{
    internal class FMV : ITP
    {
        private int count;
        private long physicalSize;
        /// <summary>
        /// Set and read only through WL; no QL overload changes it.
        /// </summary>
        private bool special;

        public FMV() { }

        public FMV(int count, long physicalSize) {
            this.count = count;
            this.physicalSize = physicalSize;
        }

        /// <summary>
        /// A null argument leaves the previous count and size unchanged instead of clearing them.
        /// </summary>
        public void QL(Metrics metrics) {
            if (metrics != null) {
                count = metrics._Count;
                physicalSize = metrics._PhysicalSize;
            }
        }

        /// <summary>
        /// Both totals start again from zero. For example, counts 3 and 4 give 7, only the first
        /// set gives 3, and both null give 0 and 0.
        /// </summary>
        public void QL(Metrics first, Metrics second) {
            count = 0;
            physicalSize = 0;
            if (first != null) {
                count += first._Count;
                physicalSize += first._PhysicalSize;
            }
            if (second != null) {
                count += second._Count;
                physicalSize += second._PhysicalSize;
            }
        }

        /// <summary>
        /// Null elements are skipped, but the array itself must not be null because foreach
        /// dereferences it. An empty array leaves both totals at 0.
        /// </summary>
        public void QL(Metrics[] list) {
            count = 0;
            physicalSize = 0;

            foreach (Metrics metrics in list) {
                if (metrics != null) {
                    count += metrics._Count;
                    physicalSize += metrics._PhysicalSize;
                }
            }
        }

        public int Z {
            get {
                return count;
            }
            set {
                count = value;
            }
        }

        public long I {
            get {
                return physicalSize;
            }
            set {
                physicalSize = value;
            }
        }

        public bool WL {
            get {
                return special;
            }
            set {
                special = value;
            }
        }
    }
}
