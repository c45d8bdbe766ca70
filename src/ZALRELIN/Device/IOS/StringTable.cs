using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The product's strings looked up by number. They are read from a plain table resource
    /// (<see cref="ResourceName"/>: one "number TAB text" a line, UTF-8) only if the assembly holds
    /// one; the product's own hidden string table is not read. The assembly holds no such table,
    /// so <see cref="Get"/> returns null for every number.
    /// </summary>
    internal static class StringTable
    {
        /// <summary>
        /// The manifest resource name of the plain table.
        /// </summary>
        internal const string ResourceName = "ZALRELIN.Device.IOS.StringTable.txt";

        private static readonly object syncRoot = new object();
        private static Dictionary<int, string> table;

        /// <summary>
        /// The string with the given number, or null when there is no table or no such number.
        /// </summary>
        public static string Get(int id)
        {
            string value;
            return Table.TryGetValue(id, out value) ? value : null;
        }

        /// <summary>
        /// Read once, on first use; empty when the assembly holds no table.
        /// </summary>
        private static Dictionary<int, string> Table
        {
            get
            {
                lock (syncRoot)
                {
                    if (table == null)
                    {
                        table = Load(typeof(StringTable).Assembly);
                    }
                    return table;
                }
            }
        }

        private static Dictionary<int, string> Load(Assembly assembly)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            using (Stream stream = assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                {
                    return result;
                }
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int tab = line.IndexOf('\t');
                        int id;
                        if (tab > 0 && int.TryParse(line.Substring(0, tab), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                        {
                            result[id] = line.Substring(tab + 1);
                        }
                    }
                }
            }
            return result;
        }
    }
}
