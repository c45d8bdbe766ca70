/*
 * Declares the record shapes sent to the phone for calendars, events, display alarms and
 * recurrence rules, each an EntityRecord with public fields tagged by XmlElement names.
 * CalendarSaveSyncTask creates and fills them and passes them to RecordEntity.SetEntity. Each
 * record turns its integer id into a "prefix/id" key with FormatKey and reads one back with
 * ParseKey; calendars use prefix 1 and the other three use prefix 2. Links between records use the
 * same string form in one-element arrays (calendar on events, owner on alarms and recurrences),
 * with int properties that read and write the number after the slash.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;
using ST = System.Threading;

using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Calendars
{
    /// <summary>
    /// Record for one calendar. BuildCalendar fills only title, so colorComponents, read_only and
    /// supported_entity_types go out with the defaults set here: null, 0 and "4".
    /// </summary>
    [System.Reflection.Obfuscation]
    class CalendarEntityRecord : EntityRecord
    {
        public CalendarEntityRecord() { }

        [XmlElement("colorComponents")]
        [System.Reflection.Obfuscation]
        public int[] colorComponents = null;
        [XmlElement("readonly")]
        [System.Reflection.Obfuscation]
        public int read_only = 0;
        [XmlElement("supported_entity_types")]
        [System.Reflection.Obfuscation]
        public string supported_entity_types = "4";
        [XmlElement("title")]
        [System.Reflection.Obfuscation]
        public string title;

        /// <summary>
        /// Takes the number after the first slash as id, so "1/7" gives 7 and "1/7/9" also gives 7.
        /// A null or empty key, or one with no slash, leaves id as it was. A non-numeric second
        /// part sets id to 0, because int.TryParse writes 0 to its out argument when it fails.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] keys = key.Split('/');
                if (keys.Length > 1)
                {
                    int.TryParse(keys[1], out this.id);
                }
            }
        }

        public override string FormatKey()
        {
            // Calendars are keyed with prefix 1, the form events use to reference them.
            return string.Format(NumberFormatInfo.InvariantInfo, "1/{0}", this.id);
        }
    }

    /// <summary>
    /// Record for one event, filled by BuildCalendarEvent. Its dates are set either to UTC or to
    /// local ticks marked as UTC, and timezone then holds either the device zone or "GMT".
    /// </summary>
    [System.Reflection.Obfuscation]
    class CalendarEventRecord : EntityRecord
    {
        public CalendarEventRecord() { }

        /// <summary>
        /// Several element names here contain spaces or a dot, such as "all day" and "start
        /// date.timezone", so they differ from the C# field names.
        /// </summary>
        [XmlElement("all day")]
        [System.Reflection.Obfuscation]
        public int allday;
        [XmlElement("description")]
        [System.Reflection.Obfuscation]
        public string description;
        [XmlElement("end date")]
        [System.Reflection.Obfuscation]
        public DateTime enddate;
        [XmlElement("location")]
        [System.Reflection.Obfuscation]
        public string location;
        [XmlElement("start date")]
        [System.Reflection.Obfuscation]
        public DateTime startdate;
        [XmlElement("summary")]
        [System.Reflection.Obfuscation]
        public string summary;
        [XmlElement("url")]
        [System.Reflection.Obfuscation]
        public string url;
        [XmlElement("calendar")]
        [System.Reflection.Obfuscation]
        public string[] calendar;
        [XmlElement("exception dates")]
        [System.Reflection.Obfuscation]
        public DateTime[] exceptiondates;
        [XmlElement("start date.timezone")]
        [System.Reflection.Obfuscation]
        public string timezone;
        /// <summary>
        /// Holds at most one key, that of the main event. BuildCalendarEvent sets it only when the
        /// main event's key was recorded earlier in the same batch.
        /// </summary>
        [XmlElement("main event")]
        [System.Reflection.Obfuscation]
        public string[] originItemIDs;
        [XmlElement("original date")]
        [System.Reflection.Obfuscation]
        public DateTime? originalDate;

        [XmlIgnore]
        [System.Reflection.Obfuscation]
        public int CalendarId
        {
            // Reads only the first entry and the number after its slash, so { "1/4" } gives 4. A
            // null or empty array gives 0, as does an entry without exactly one slash, such as "4"
            // or "1/4/2". A non-numeric number part makes int.Parse throw a FormatException.
            get
            {
                if (this.calendar != null && this.calendar.Length > 0)
                {
                    string[] vals = this.calendar[0].Split('/');
                    if (vals.Length == 2)
                    {
                        return int.Parse(vals[1]);
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            // Replaces the whole array with one entry in the calendar key form, so 4 becomes {
            // "1/4" }. This matches CalendarEntityRecord.FormatKey and the string
            // BuildCalendarEvent writes directly.
            set
            {
                this.calendar = new string[] { string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}", 1, value) };
            }
        }

        /// <summary>
        /// Parses the key the same way as CalendarEntityRecord.ParseKey; the prefix is not checked.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] keys = key.Split('/');
                if (keys.Length > 1)
                {
                    int.TryParse(keys[1], out this.id);
                }
            }
        }

        /// <summary>
        /// Gives "2/35" for id 35. BuildCalendarEvent uses this as the key for modified and deleted
        /// events, and alarms and recurrences point at their event in the same form.
        /// </summary>
        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}", 2, this.id);
        }
    }

    /// <summary>
    /// Reminder record built by BuildAlert: triggerduration is the reminder's minutes negated, and
    /// owner links the record to its event.
    /// </summary>
    [System.Reflection.Obfuscation]
    class CalendarDisplayAlarmRecord : EntityRecord
    {
        public CalendarDisplayAlarmRecord() { }

        [XmlElement("description")]
        [System.Reflection.Obfuscation]
        public string description;
        [XmlElement("owner")]
        [System.Reflection.Obfuscation]
        public string[] owner;
        [XmlElement("triggerduration")]
        [System.Reflection.Obfuscation]
        public int triggerduration;

        /// <summary>
        /// The getter ignores the prefix. The setter writes prefix 2, the event's, as BuildAlert
        /// does.
        /// </summary>
        [XmlIgnore]
        [System.Reflection.Obfuscation]
        public int CalendarEventId
        {
            // Parses owner the same way CalendarEventRecord.CalendarId parses calendar: { "2/35" }
            // gives 35, a missing or malformed entry gives 0, and a non-numeric number throws.
            get
            {
                if (this.owner != null && this.owner.Length > 0)
                {
                    string[] vals = this.owner[0].Split('/');
                    if (vals.Length == 2)
                    {
                        return int.Parse(vals[1]);
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                this.owner = new string[] { string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}", 2, value) };
            }
        }
        /// <summary>
        /// Parses the key like the other ParseKey methods in this file: the number after the first
        /// slash, or id left unchanged when there is no slash.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] keys = key.Split('/');
                if (keys.Length > 1)
                {
                    int.TryParse(keys[1], out this.id);
                }
            }
        }

        public override string FormatKey()
        {
            // Gives "2/{id}", the same form as CalendarEventRecord.FormatKey.
            return string.Format(NumberFormatInfo.InvariantInfo, "2/{0}", this.id);
        }
    }

    /// <summary>
    /// Recurrence rule built by BuildRecurrence. frequency comes from CalendarCommon, until may be
    /// null, and the byday arrays are set only for weekday repeats.
    /// </summary>
    [System.Reflection.Obfuscation]
    class CalendarRecurrenceRecord : EntityRecord
    {
        public CalendarRecurrenceRecord() { }

        [XmlElement("frequency")]
        [System.Reflection.Obfuscation]
        public string frequency;
        [XmlElement("owner")]
        [System.Reflection.Obfuscation]
        public string[] owner;
        [XmlElement("until")]
        [System.Reflection.Obfuscation]
        public DateTime? until;
        [XmlElement("bymonthday")]
        [System.Reflection.Obfuscation]
        public int[] bymonthday;
        [XmlElement("bydaydays")]
        [System.Reflection.Obfuscation]
        public string[] bydaydays;
        [XmlElement("bydayfreq")]
        [System.Reflection.Obfuscation]
        public int[] bydayfreq;

        /// <summary>
        /// BuildRecurrence always assigns interval, so this default of 1 never reaches the records
        /// it builds.
        /// </summary>
        [XmlElement("interval")]
        [System.Reflection.Obfuscation]
        public int interval = 1;

        /// <summary>
        /// The setter writes prefix 2, the same "2/Id" form BuildRecurrence writes straight to owner.
        /// </summary>
        [XmlIgnore]
        [System.Reflection.Obfuscation]
        public int CalendarEventId
        {
            // Parses owner the same way as CalendarDisplayAlarmRecord.CalendarEventId: the number
            // after the slash of the first entry, or 0 when there is no usable entry.
            get
            {
                if (this.owner != null && this.owner.Length > 0)
                {
                    string[] vals = this.owner[0].Split('/');
                    if (vals.Length == 2)
                    {
                        return int.Parse(vals[1]);
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                this.owner = new string[] { string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}", 2, value) };
            }
        }

        /// <summary>
        /// Parses the key like CalendarEntityRecord.ParseKey; the prefix is ignored.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] keys = key.Split('/');
                if (keys.Length > 1)
                {
                    int.TryParse(keys[1], out this.id);
                }
            }
        }

        /// <summary>
        /// Gives "2/{id}", so id 8 becomes "2/8".
        /// </summary>
        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "2/{0}", this.id);
        }
    }
}
