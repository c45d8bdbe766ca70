namespace ZALRELIN.Configuration
{
    /// <summary>
    /// Short name for the app-wide folders of <see cref="BaseConfig"/>.
    /// </summary>
    public static class ZalrelinConfig
    {
        /// <summary>The app's data folder (see <see cref="BaseConfig.MyAppDataPath"/>).</summary>
        public static string MyAppDataPath
        {
            get { return BaseConfig.MyAppDataPath; }
        }
    }
}
