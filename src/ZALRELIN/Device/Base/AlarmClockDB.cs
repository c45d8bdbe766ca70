using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The alarms of the device's Clock app, kept in a preferences plist of the backup folder:
    /// HomeDomain Library/Preferences/com.apple.mobiletimer.plist before iOS 12 (array "Alarms" of
    /// dictionaries: alarmId, hour, minute, daySetting, allowsSnooze, title, ...), and
    /// com.apple.mobiletimerd.plist from iOS 12 ("MTAlarms", a dictionary whose "MTAlarms" array
    /// holds the alarms, plain or as keyed archives with MTAlarm* keys). An alarm's values are
    /// found under either naming; keys an alarm does not have are left alone, and a new alarm
    /// takes the layout of an alarm already there (the first one) when the list has one. An
    /// alarm is matched by its alarmId; loaded alarms are numbered 1, 2, ... in list order.
    /// Changes are kept in memory until Commit writes the plist (binary).
    /// </summary>
    public class AlarmClockDB : IAlarmClockDB, IDisposable
    {
        private const string Domain = "HomeDomain";
        private const string ClockPlist = "Library/Preferences/com.apple.mobiletimer.plist";
        private const string ClockPlist12 = "Library/Preferences/com.apple.mobiletimerd.plist";
        private const string AlarmsKey = "Alarms";
        private const string AlarmsKey12 = "MTAlarms";

        private static readonly string[] IdKeys = { "alarmId", "MTAlarmID" };
        private static readonly string[] HourKeys = { "hour", "MTAlarmHour" };
        private static readonly string[] MinuteKeys = { "minute", "MTAlarmMinute" };
        private static readonly string[] TitleKeys = { "title", "MTAlarmTitle" };
        private static readonly string[] RepeatKeys = { "daySetting", "MTAlarmRepeatSchedule" };
        private static readonly string[] SnoozeKeys = { "allowsSnooze", "MTAlarmAllowsSnooze" };
        private static readonly string[] EnabledKeys = { "active", "MTAlarmEnabled" };
        private static readonly string[] VibrateKeys = { "vibrate", "MTAlarmVibrate" };
        private static readonly string[] RevisionKeys = { "revision" };
        private static readonly string[] ModifiedKeys = { "lastModified", "MTAlarmLastModifiedDate" };

        private readonly string path;
        private readonly Version version;
        private readonly string timeZone;
        private readonly bool writable;
        private NSDictionary root;
        private NSArray alarms;
        private bool changed;

        /// <summary>
        /// The clock plist of the backup folder <paramref name="dir"/> (laid out as the backup of a
        /// device of <paramref name="version"/>); <paramref name="timeZone"/> is the device's time
        /// zone, the one the alarms' hours and minutes are in. Only a writable one takes changes.
        /// </summary>
        public AlarmClockDB(string dir, Version version, string timeZone, bool writable)
        {
            this.version = version;
            this.timeZone = timeZone;
            this.writable = writable;
            this.path = Path.Combine(dir, BackupFilePath(version, version.Major >= 12 ? ClockPlist12 : ClockPlist));
            if (File.Exists(path))
            {
                root = NSDictionary.FromFile(path);
            }
            if (root == null)
            {
                root = new NSDictionary();
            }
            alarms = FindAlarms(false);
        }

        /// <summary>The path of the clock plist.</summary>
        public string DBPath
        {
            get { return path; }
        }

        /// <summary>The device's time zone the alarm times are in.</summary>
        public string TimeZone
        {
            get { return timeZone; }
        }

        public bool Exists
        {
            get { return File.Exists(path); }
        }

        /// <summary>The size of the clock plist in bytes; 0 when it is not there.</summary>
        public long GetDBSize()
        {
            FileInfo info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
        }

        /// <summary>The alarms in the order the Clock app lists them.</summary>
        public IEnumerable<BaseAlarmClockRecord> GetItems()
        {
            List<BaseAlarmClockRecord> list = new List<BaseAlarmClockRecord>();
            if (alarms == null)
            {
                return list;
            }
            for (int i = 0; i < alarms.Count; i++)
            {
                Alarm alarm = Alarm.Open(alarms[i]);
                if (alarm == null)
                {
                    continue;
                }
                BaseAlarmClockRecord record = new BaseAlarmClockRecord();
                record.id = i + 1;
                record.alarmId = alarm.GetText(IdKeys);
                record.label = alarm.GetText(TitleKeys);
                record.hour = alarm.GetInt(HourKeys, 0);
                record.minute = alarm.GetInt(MinuteKeys, 0);
                record.repeats = (AlarmRepeats)(alarm.GetInt(RepeatKeys, 0) & (int)AlarmRepeats.Everyday);
                record.snooze = alarm.GetBool(SnoozeKeys, true);
                record.enabled = alarm.GetBool(EnabledKeys, true);
                record.vibrate = alarm.GetBool(VibrateKeys, true);
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// Writes the alarm by its state: an added alarm joins the list with a new alarmId, a
        /// changed one gets its values, a deleted one leaves the list. Gives the alarms changed: 0
        /// for an alarm that is not in the list, or an added one when the list's layout is not
        /// known (an empty list from iOS 12 on).
        /// </summary>
        public int UpdateItem(BaseAlarmClockItem<BaseAlarmClockRecord> item)
        {
            CheckWritable();
            BaseAlarmClockRecord record = item.Record;
            switch (item.ItemState)
            {
            case DataItemState.Added:
                {
                    if (alarms == null)
                    {
                        alarms = FindAlarms(true);
                    }
                    Alarm alarm = NewAlarm();
                    if (alarm == null)
                    {
                        return 0;
                    }
                    record.alarmId = alarm.NewId(IdKeys);
                    Fill(alarm, record);
                    alarms.Add(alarm.Value);
                    changed = true;
                    return 1;
                }
            case DataItemState.Modified:
                {
                    int index = IndexOf(record.alarmId);
                    if (index < 0)
                    {
                        return 0;
                    }
                    Alarm alarm = Alarm.Open(alarms[index]);
                    Fill(alarm, record);
                    alarms[index] = alarm.Value;
                    changed = true;
                    return 1;
                }
            case DataItemState.Deleted:
                {
                    int index = IndexOf(record.alarmId);
                    if (index < 0)
                    {
                        return 0;
                    }
                    alarms.RemoveAt(index);
                    changed = true;
                    return 1;
                }
            default:
                return 0;
            }
        }

        /// <summary>Removes every alarm; gives the number removed.</summary>
        public int ClearAll()
        {
            CheckWritable();
            if (alarms == null || alarms.Count == 0)
            {
                return 0;
            }
            int count = alarms.Count;
            alarms.Clear();
            changed = true;
            return count;
        }

        /// <summary>Writes the plist when an alarm changed since it was read.</summary>
        public void Commit()
        {
            if (!changed)
            {
                return;
            }
            CheckWritable();
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            root.Save(path, NSPropertyListFormat.Binary);
            changed = false;
        }

        /// <summary>Drops the changes not committed.</summary>
        public void Dispose()
        {
            changed = false;
        }

        private void CheckWritable()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The alarm plist was opened read-only: " + path);
            }
        }

        /// <summary>The array of alarms in the plist; made when <paramref name="create"/> is set and it is missing.</summary>
        private NSArray FindAlarms(bool create)
        {
            if (version.Major >= 12)
            {
                NSDictionary holder = root.TryGetDict(AlarmsKey12);
                if (holder == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    holder = new NSDictionary();
                    root[AlarmsKey12] = holder;
                }
                NSArray list = holder.TryGetArray(AlarmsKey12, null);
                if (list == null && create)
                {
                    list = new NSArray();
                    holder[AlarmsKey12] = list;
                }
                return list;
            }
            NSArray array = root.TryGetArray(AlarmsKey, null);
            if (array == null && create)
            {
                array = new NSArray();
                root[AlarmsKey] = array;
            }
            return array;
        }

        /// <summary>
        /// A new alarm laid out like the first alarm of the list; before iOS 12 a plain dictionary
        /// when the list is empty; null when the layout is not known.
        /// </summary>
        private Alarm NewAlarm()
        {
            foreach (object existing in alarms)
            {
                Alarm template = Alarm.Open(existing);
                if (template != null)
                {
                    return template.Copy();
                }
            }
            if (version.Major >= 12)
            {
                return null;
            }
            NSDictionary dict = new NSDictionary();
            dict["alarmId"] = string.Empty;
            dict["hour"] = 0;
            dict["minute"] = 0;
            dict["daySetting"] = 0;
            dict["allowsSnooze"] = true;
            dict["title"] = string.Empty;
            dict["revision"] = 0;
            return Alarm.Open(dict);
        }

        private void Fill(Alarm alarm, BaseAlarmClockRecord record)
        {
            alarm.Set(TitleKeys, record.label ?? string.Empty);
            alarm.Set(HourKeys, record.hour);
            alarm.Set(MinuteKeys, record.minute);
            alarm.Set(RepeatKeys, (int)record.repeats);
            alarm.Set(SnoozeKeys, record.snooze);
            alarm.Set(EnabledKeys, record.enabled);
            alarm.Set(VibrateKeys, record.vibrate);
            alarm.Set(RevisionKeys, alarm.GetInt(RevisionKeys, 0) + 1);
            alarm.Set(ModifiedKeys, DateTime.Now);
        }

        private int IndexOf(string alarmId)
        {
            if (alarms == null || string.IsNullOrEmpty(alarmId))
            {
                return -1;
            }
            for (int i = 0; i < alarms.Count; i++)
            {
                Alarm alarm = Alarm.Open(alarms[i]);
                if (alarm != null && string.Equals(alarm.GetText(IdKeys), alarmId, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Where a backup keeps the file of <paramref name="relativePath"/> in HomeDomain: named by
        /// the SHA-1 of "domain-path", in a folder of its first two characters from iOS 10 on.
        /// </summary>
        private static string BackupFilePath(Version version, string relativePath)
        {
            StringBuilder id = new StringBuilder(40);
            using (SHA1 sha1 = SHA1.Create())
            {
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(Domain + "-" + relativePath)))
                {
                    id.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
            }
            string name = id.ToString();
            return version.Major >= 10 ? Path.Combine(name.Substring(0, 2), name) : name;
        }

        /// <summary>
        /// One alarm of the list: a dictionary, or the data of a keyed archive whose top object
        /// holds the values (strings and ids there may be references into $objects).
        /// </summary>
        private sealed class Alarm
        {
            private readonly NSDictionary values;
            private readonly NSArray objects;
            private readonly NSDictionary archive;

            private Alarm(NSDictionary values, NSArray objects, NSDictionary archive)
            {
                this.values = values;
                this.objects = objects;
                this.archive = archive;
            }

            /// <summary>An alarm of the list; null for an entry that is neither form.</summary>
            public static Alarm Open(object entry)
            {
                NSDictionary dict = entry as NSDictionary;
                if (dict != null)
                {
                    return new Alarm(dict, null, null);
                }
                byte[] data = entry as byte[];
                if (data == null)
                {
                    return null;
                }
                NSPropertyList plist;
                try
                {
                    plist = NSPropertyList.GetNSArray(data);
                }
                catch (FormatException)
                {
                    return null;
                }
                NSDictionary archive = plist == null ? null : plist.ContentDict;
                NSArray objects = archive == null ? null : archive.TryGetArray("$objects", null);
                NSDictionary top = archive == null ? null : archive.TryGetDict("$top");
                if (objects == null || top == null)
                {
                    return null;
                }
                object rootRef;
                top.TryGetValue("root", out rootRef);
                NSDictionary topObject = Resolve(objects, rootRef) as NSDictionary;
                return topObject == null ? null : new Alarm(topObject, objects, archive);
            }

            /// <summary>The entry to store in the list: the dictionary, or the archive written again.</summary>
            public object Value
            {
                get { return archive == null ? (object)values : NSPropertyList.MakeNSKeyedArchiver(archive); }
            }

            /// <summary>A copy of the alarm, to be filled as a new one.</summary>
            public Alarm Copy()
            {
                if (archive == null)
                {
                    NSDictionary copy = new NSDictionary();
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        copy[pair.Key] = pair.Value;
                    }
                    return new Alarm(copy, null, null);
                }
                return Open(NSPropertyList.MakeNSKeyedArchiver(archive));
            }

            /// <summary>Gives the alarm a new id (a UUID) under the first id key it has; the id as text.</summary>
            public string NewId(string[] keys)
            {
                Guid guid = Guid.NewGuid();
                string key = FindKey(keys) ?? keys[0];
                object current;
                values.TryGetValue(key, out current);
                NSDictionary uuid = Resolve(objects, current) as NSDictionary;
                if (uuid != null && uuid.ContainsKey("NS.uuidbytes"))
                {
                    uuid["NS.uuidbytes"] = guid.ToByteArray();
                    return FormatUuid((byte[])uuid["NS.uuidbytes"]);
                }
                string text = guid.ToString().ToUpperInvariant();
                Set(new string[] { key }, text, true);
                return text;
            }

            public string GetText(string[] keys)
            {
                string key = FindKey(keys);
                if (key == null)
                {
                    return null;
                }
                object value = Resolve(objects, values[key]);
                NSDictionary uuid = value as NSDictionary;
                if (uuid != null)
                {
                    byte[] bytes = uuid.TryGetValue<byte[]>("NS.uuidbytes", null);
                    return bytes == null ? uuid.TryGetString("NS.string") : FormatUuid(bytes);
                }
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            public int GetInt(string[] keys, int defaultValue)
            {
                string key = FindKey(keys);
                object value = key == null ? null : Resolve(objects, values[key]);
                if (value is bool)
                {
                    return (bool)value ? 1 : 0;
                }
                try
                {
                    return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return defaultValue;
                }
                catch (InvalidCastException)
                {
                    return defaultValue;
                }
            }

            public bool GetBool(string[] keys, bool defaultValue)
            {
                string key = FindKey(keys);
                object value = key == null ? null : Resolve(objects, values[key]);
                if (value is bool)
                {
                    return (bool)value;
                }
                return value == null ? defaultValue : GetInt(keys, defaultValue ? 1 : 0) != 0;
            }

            /// <summary>Sets the value under the first of the keys the alarm has; keys it has none of stay out.</summary>
            public void Set(string[] keys, object value)
            {
                Set(keys, value, false);
            }

            private void Set(string[] keys, object value, bool add)
            {
                string key = FindKey(keys) ?? (add ? keys[0] : null);
                if (key == null)
                {
                    return;
                }
                object current;
                values.TryGetValue(key, out current);
                int index;
                if (objects != null && IsReference(current, out index) && index < objects.Count)
                {
                    NSDictionary encoded = objects[index] as NSDictionary;
                    if (encoded == null)
                    {
                        objects[index] = value;
                    }
                    else if (value is DateTime && encoded.ContainsKey("NS.time"))
                    {
                        encoded["NS.time"] = DateTimeUtils.ToEpoch2001((DateTime)value);
                    }
                }
                else if (objects != null && value is string)
                {
                    values[key] = Reference(value);
                }
                else
                {
                    values[key] = current is bool && !(value is bool) ? (object)(Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0) : value;
                }
            }

            private string FindKey(string[] keys)
            {
                foreach (string key in keys)
                {
                    if (values.ContainsKey(key))
                    {
                        return key;
                    }
                }
                return null;
            }

            /// <summary>Adds a value to $objects; the reference to it.</summary>
            private NSDictionary Reference(object value)
            {
                objects.Add(value);
                NSDictionary reference = new NSDictionary();
                reference[NSKeyedUidKey] = objects.Count - 1;
                return reference;
            }

            private const string NSKeyedUidKey = "NS.size";

            private static bool IsReference(object value, out int index)
            {
                index = -1;
                NSDictionary dict = value as NSDictionary;
                if (dict == null || dict.Count != 1 || !dict.ContainsKey(NSKeyedUidKey))
                {
                    return false;
                }
                index = Convert.ToInt32(dict[NSKeyedUidKey], CultureInfo.InvariantCulture);
                return true;
            }

            private static object Resolve(NSArray objects, object value)
            {
                int index;
                if (objects != null && IsReference(value, out index))
                {
                    return index >= 0 && index < objects.Count ? objects[index] : null;
                }
                return value;
            }

            private static string FormatUuid(byte[] bytes)
            {
                StringBuilder text = new StringBuilder(36);
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (i == 4 || i == 6 || i == 8 || i == 10)
                    {
                        text.Append('-');
                    }
                    text.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
                }
                return text.ToString();
            }
        }
    }
}
