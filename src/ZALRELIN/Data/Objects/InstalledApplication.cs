namespace ZALRELIN.Data.Objects
{
    /// <summary>
    /// An application installed on the device, as far as backup files are sorted by it.
    /// </summary>
    public class InstalledApplication
    {
        public InstalledApplication(string bundleId, string name, int category)
        {
            BundleId = bundleId;
            Name = name;
            Category = category;
        }

        public string BundleId { get; private set; }

        public string Name { get; private set; }

        /// <summary>The category the application's backup files are counted under.</summary>
        public int Category { get; private set; }
    }
}
