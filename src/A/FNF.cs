/*
 * Stores one storage figure for FPH: total, available and used counts, plus a name, capability and
 * category fixed at construction. FB replaces total and available and derives used from them,
 * while the constructor takes used as given.
 */
using ZALRELIN.Device;

namespace A
{
    class FNF : FPH
    {
        public FNF(long total, long available, long used, string name, CJH capability, GPH category)
        {
            this.total = total;
            this.available = available;
            this.used = used;
            this.name = name;
            this.capability = capability;
            this.category = category;
        }
        public void FB(long total, long available)
        {
            this.total = total;
            this.available = available;
            // Used is total minus available; for example, 100 and 30 give 70. An available value
            // above total gives a negative used.
            this.used = total - available;
        }
        public long I
        {
            get
            {
                return this.total;
            }
        }
        public long Z
        {
            get
            {
                return this.available;
            }
        }
        public long AB
        {
            get
            {
                return this.used;
            }
        }
        public CJH BB
        {
            get
            {
                return this.capability;
            }
        }
        public string CB
        {
            get
            {
                return this.name;
            }
        }
        public GPH DB
        {
            get
            {
                return this.category;
            }
        }
        /// <summary>
        /// EB is true for every instance.
        /// </summary>
        public bool EB
        {
            get
            {
                return true;
            }
        }
        private long total;
        private long available;
        private long used;
        private string name;
        private CJH capability;
        private GPH category;
    }
}
