using System;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// The plain settings source of the library: environment variables named "ZALRELIN_" plus the
    /// setting's name (for example ZALRELIN_APPDATA). A setting that is not set, or set empty,
    /// gives the default the caller names.
    /// </summary>
    public static class AppSettings
    {
        public const string Prefix = "ZALRELIN_";

        /// <summary>The value of the setting, or <paramref name="defaultValue"/> when it is not set.</summary>
        public static string Get(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(Prefix + name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// The setting read as a flag: "1", "true", "yes" and "on" are true, "0", "false", "no"
        /// and "off" false (any case); anything else gives <paramref name="defaultValue"/>.
        /// </summary>
        public static bool GetFlag(string name, bool defaultValue)
        {
            string value = Get(name, null);
            if (value == null)
                return defaultValue;
            switch (value.Trim().ToLowerInvariant())
            {
                case "1":
                case "true":
                case "yes":
                case "on":
                    return true;
                case "0":
                case "false":
                case "no":
                case "off":
                    return false;
                default:
                    return defaultValue;
            }
        }
    }
}
