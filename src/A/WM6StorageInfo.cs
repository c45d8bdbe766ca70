/*
 * Holds one storage area's capacity, free space, usage, volume name, category and unit; after
 * construction only FB changes the sizes.
 */
namespace A
{
    internal class WM6StorageInfo : WEI
    {
        private long capacitySize;
        private long availableSize;
        private long usageSize;
        private string driveVolume;
        private PXH category;
        private XEI unit;

        public WM6StorageInfo(long capacity, long available, long usage, string driveVolume, PXH category, XEI unit)
        {
            this.capacitySize = capacity;
            this.availableSize = available;
            this.usageSize = usage;
            this.driveVolume = driveVolume;
            this.category = category;
            this.unit = unit;
        }

        /// <summary>
        /// Usage is derived as capacity minus available, so 32,000 and 12,000 give 20,000. The
        /// constructor, by contrast, stores usage as given without checking it against the other
        /// two values.
        /// </summary>
        public void FB(long capacitySize, long availableSize)
        {
            this.capacitySize = capacitySize;
            this.availableSize = availableSize;
            this.usageSize = capacitySize - availableSize;
        }

        public long I
        {
            get { return capacitySize; }
        }

        public long Z
        {
            get { return availableSize; }
        }

        public long AB
        {
            get { return usageSize; }
        }

        public PXH BB
        {
            get { return category; }
        }

        public string CB
        {
            get { return driveVolume; }
        }

        public XEI DB
        {
            get { return unit; }
        }

        /// <summary>
        /// Reported as true for every instance.
        /// </summary>
        public bool EB
        {
            get { return true; }
        }
    }
}
