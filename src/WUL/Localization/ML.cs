using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRELIN.Configuration;

namespace WUL.Localization
{
    /// <summary>
    /// Texts shown to the user, by key. The translations are read once from the file named by the
    /// setting LANG_FILE (UTF-8 lines "key=text"; empty lines and lines starting with '#' are
    /// skipped); a key it doesn't hold, or no file, gives the default text the caller passes.
    /// </summary>
    public static class ML
    {
        private static readonly Dictionary<string, string> texts = Load(AppSettings.Get("LANG_FILE", null));

        private static Dictionary<string, string> Load(string path)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return result;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (line.Length == 0 || line[0] == '#')
                    continue;
                int i = line.IndexOf('=');
                if (i > 0)
                    result[line.Substring(0, i).Trim()] = line.Substring(i + 1);
            }
            return result;
        }

        /// <summary>The text of <paramref name="key"/>, or <paramref name="defaultText"/>.</summary>
        public static string GetText(string key, string defaultText)
        {
            string text;
            if (key != null && texts.TryGetValue(key, out text))
                return text;
            return defaultText;
        }
    }
}
