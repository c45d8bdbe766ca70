using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// A plist dictionary: string keys, plist values (string, integer, double, bool, DateTime,
    /// byte[], NSArray, NSDictionary), kept in insertion order. The TryGet methods never throw:
    /// they look the key up, and when it is absent and holds '/', follow it as a path through
    /// nested dictionaries ("Params/AssetManifest/Photo"); a value that cannot be converted to
    /// the asked type gives the default.
    /// </summary>
    public class NSDictionary : Dictionary<string, object>
    {
        public NSDictionary()
            : base(StringComparer.Ordinal)
        {
        }

        /// <summary>
        /// Reads a plist file in either format. Returns null when its top value is not a
        /// dictionary; a missing file throws FileNotFoundException.
        /// </summary>
        public static NSDictionary FromFile(string path)
        {
            return NSPropertyList.Parse(File.ReadAllBytes(path), NSPropertyList.UidKey) as NSDictionary;
        }

        /// <summary>
        /// Reads the rest of stream as a plist in either format; null when the top value is not a
        /// dictionary.
        /// </summary>
        public static NSDictionary FromStream(Stream stream)
        {
            return NSPropertyList.Parse(NSPropertyList.ReadAll(stream), NSPropertyList.UidKey) as NSDictionary;
        }

        /// <summary>
        /// Reads the rest of stream as a plist that must be in format (FormatException otherwise);
        /// null when the top value is not a dictionary.
        /// </summary>
        public static NSDictionary FromStream(Stream stream, NSPropertyListFormat format)
        {
            return NSPropertyList.Parse(NSPropertyList.ReadAll(stream), format) as NSDictionary;
        }

        /// <summary>The string under key in node; null when node is null or there is none.</summary>
        public static string TryGetString(NSDictionary node, string key)
        {
            return node == null ? null : node.TryGetString(key);
        }

        /// <summary>Sets key only when value is not null; true when it was set.</summary>
        public static bool TrySetNotNullString(NSDictionary dict, string key, string value)
        {
            if (dict == null || key == null || value == null)
            {
                return false;
            }
            dict[key] = value;
            return true;
        }

        /// <summary>
        /// Sets key to value, a null value as the empty string (a plist cannot hold null, and an
        /// empty field is how a cleared value reaches the device).
        /// </summary>
        public static bool TrySetString(NSDictionary dict, string key, string value)
        {
            return TrySetValue(dict, key, value ?? string.Empty);
        }

        /// <summary>
        /// Sets key to value (adding or replacing); a null value is stored as the empty string,
        /// as in TrySetString. False only when dict or key is null.
        /// </summary>
        public static bool TrySetValue(NSDictionary dict, string key, object value)
        {
            if (dict == null || key == null)
            {
                return false;
            }
            dict[key] = value ?? string.Empty;
            return true;
        }

        /// <summary>The dictionary under key, added empty first when there is none.</summary>
        public NSDictionary CheckAddDict(string key)
        {
            NSDictionary dict = TryGetDict(key);
            if (dict == null)
            {
                dict = new NSDictionary();
                this[key] = dict;
            }
            return dict;
        }

        /// <summary>The array under key, added empty first when there is none.</summary>
        public NSArray CheckAddArray(string key)
        {
            NSArray array = TryGetArray(key, null);
            if (array == null)
            {
                array = new NSArray();
                this[key] = array;
            }
            return array;
        }

        /// <summary>
        /// The value under key or path converted to T, or defaultValue when there is none or it
        /// does not convert (e.g. TryGetValue("TimeZoneOffsetFromUTC", 0)).
        /// </summary>
        public T TryGetValue<T>(string key, T defaultValue)
        {
            object value;
            object converted;
            if (TryFindValue(key, out value) && PropertyListValue.TryConvert(value, typeof(T), out converted))
            {
                return (T)converted;
            }
            return defaultValue;
        }

        public string TryGetString(string key)
        {
            return TryGetValue<string>(key, null);
        }

        public NSDictionary TryGetDict(string key)
        {
            return TryGetValue<NSDictionary>(key, null);
        }

        public NSDictionary TryGetDict(string key, NSDictionary defaultValue)
        {
            return TryGetValue(key, defaultValue);
        }

        public NSArray TryGetArray(string key, NSArray defaultValue)
        {
            return TryGetValue(key, defaultValue);
        }

        /// <summary>The array under key or path; null when there is none.</summary>
        public NSArray TryGetArray(string key)
        {
            return TryGetValue<NSArray>(key, null);
        }

        /// <summary>
        /// Finds key, or, when it is absent, the path key names through nested dictionaries
        /// ("Variant/AssetParts" is this["Variant"]["AssetParts"]).
        /// </summary>
        public bool TryFindValue(string key, out object value)
        {
            value = null;
            if (key == null)
            {
                return false;
            }
            if (TryGetValue(key, out value))
            {
                return true;
            }
            if (key.IndexOf('/') < 0)
            {
                return false;
            }
            object node = this;
            foreach (string part in key.Split('/'))
            {
                NSDictionary dict = node as NSDictionary;
                if (dict == null || !dict.TryGetValue(part, out node))
                {
                    value = null;
                    return false;
                }
            }
            value = node;
            return true;
        }

        /// <summary>
        /// Finds the first key whose value equals value (compared as strings, ordinal).
        /// </summary>
        public bool TryFindKey(string value, out string key)
        {
            foreach (KeyValuePair<string, object> pair in this)
            {
                if (pair.Value != null && string.Equals(Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture), value, StringComparison.Ordinal))
                {
                    key = pair.Key;
                    return true;
                }
            }
            key = null;
            return false;
        }

        /// <summary>Writes the dictionary as an XML plist.</summary>
        public void Save(Stream stream)
        {
            NSPropertyList.Write(this, stream, NSPropertyListFormat.Xml, null, false, false);
        }

        public void Save(Stream stream, NSPropertyListFormat format)
        {
            NSPropertyList.Write(this, stream, format, null, false, false);
        }

        /// <summary>Creates (or overwrites) the file at path with the dictionary.</summary>
        public void Save(string path, NSPropertyListFormat format)
        {
            NSPropertyList.Write(this, path, format);
        }

        /// <summary>The dictionary as an XML plist document.</summary>
        public string SaveToXml()
        {
            return XmlPropertyList.ToXml(this);
        }

        /// <summary>The dictionary as a binary plist.</summary>
        public byte[] ToPlist()
        {
            return NSPropertyList.ToBytes(this, NSPropertyListFormat.Binary);
        }

        /// <summary>The dictionary as an XML plist document (for logs).</summary>
        public override string ToString()
        {
            return SaveToXml();
        }
    }
}
