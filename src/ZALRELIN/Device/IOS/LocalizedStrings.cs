using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The UI's localized strings, one resource table a module ("ResName_..."), each string named
    /// within its table ("ResValue_..."). A table is the .resources file
    /// "ZALRELIN.Device.IOS.&lt;module&gt;" of this assembly, read for the current UI culture.
    /// </summary>
    internal static class LocalizedStrings
    {
        private const string ResourcePrefix = "ZALRELIN.Device.IOS.";

        private static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        /// <summary>
        /// The string named instanceName in the table of moduleName; empty when the assembly has no
        /// such table or the table no such string.
        /// </summary>
        public static string GetString(string moduleName, string instanceName)
        {
            ResourceManager manager = GetManager(moduleName);
            if (manager == null || string.IsNullOrEmpty(instanceName))
            {
                return string.Empty;
            }
            try
            {
                return manager.GetString(instanceName, CultureInfo.CurrentUICulture) ?? string.Empty;
            }
            catch (MissingManifestResourceException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The manager of a module's table, made once; null when the assembly lacks the table.
        /// </summary>
        private static ResourceManager GetManager(string moduleName)
        {
            lock (managers)
            {
                ResourceManager manager;
                if (!managers.TryGetValue(moduleName, out manager))
                {
                    string baseName = ResourcePrefix + moduleName;
                    if (typeof(LocalizedStrings).Assembly.GetManifestResourceInfo(baseName + ".resources") != null)
                    {
                        manager = new ResourceManager(baseName, typeof(LocalizedStrings).Assembly);
                    }
                    managers.Add(moduleName, manager);
                }
                return manager;
            }
        }
    }
}
