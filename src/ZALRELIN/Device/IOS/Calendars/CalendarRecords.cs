/*
 * Defines the XML-serialized shapes of device calendar, event, display-alarm and recurrence
 * entries, each an OEF whose XmlElement names match the device's keys. ParseKey takes the number
 * after the first '/' of an entry key into et, and FormatKey writes et back out through an XNF.I
 * format. CalendarId and CalendarEventId read a numeric id from the first element of a "prefix/id"
 * reference array. GCF uses them to join alarms and recurrences to events and events to calendars.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using A;

namespace ZALRELIN.Device.IOS.Calendars
{
    class CalendarRecord : OEF
    {
        [XmlElement("colorComponents")]
        public int[] colorComponents;
        [XmlElement("readonly")]
        public int read_only;
        [XmlElement("title")]
        public string title;
        [XmlElement("supported_entity_types")]
        public string supported_entity_types = XNF.I(4936);

        public CalendarRecord()
        {
        }

        public override void ParseKey(string key)
        {
            // Key "x/17" sets et to 17; "x/abc" sets et to 0, since TryParse writes 0 on failure;
            // a key without '/' leaves et unchanged.
            string[] parts = key.Split('/');
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out et);
            }
        }

        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4925), et);
        }
    }

    class CalendarEventRecord : OEF
    {
        [XmlElement("all day")]
        public int allday;
        [XmlElement("description")]
        public string description;
        [XmlElement("end date")]
        public DateTime enddate;
        [XmlElement("location")]
        public string location;
        [XmlElement("start date")]
        public DateTime startdate;
        [XmlElement("summary")]
        public string summary;
        [XmlElement("url")]
        public string url;
        [XmlElement("calendar")]
        public string[] calendar;
        [XmlElement("exception dates")]
        public DateTime[] exceptiondates;
        [XmlElement("start date.timezone")]
        public string timezone;
        [XmlElement("main event")]
        public string[] originItemIDs;
        /// <summary>
        /// Nullable, so an absent element stays null; GCF turns null into DateTime.MinValue.
        /// </summary>
        [XmlElement("original date")]
        public DateTime? originalDate;

        public CalendarEventRecord()
        {
        }

        public override void ParseKey(string key)
        {
            string[] parts = key.Split('/');
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out et);
            }
        }

        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4939), 2, et);
        }

        /// <summary>
        /// XmlIgnore keeps the derived id out of serialization; only the calendar array is written.
        /// </summary>
        [XmlIgnore]
        public int CalendarId
        {
            get
            {
                if (calendar != null)
                {
                    if (calendar.Length > 0)
                    {
                        string[] parts = calendar[0].Split('/');
                        // Requires exactly two parts: "a/5" gives 5, while "a/b/5" or an empty
                        // array gives 0; a non-numeric second part makes int.Parse throw.
                        if (parts.Length == 2)
                        {
                            return int.Parse(parts[1]);
                        }
                        return 0;
                    }
                }
                return 0;
            }
            set
            {
                // Replaces the whole array with a single reference built with type number 1 and
                // the id.
                calendar = new string[] { string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4939), 1, value) };
            }
        }
    }

    class CalendarDisplayAlarmRecord : OEF
    {
        [XmlElement("description")]
        public string description;
        [XmlElement("owner")]
        public string[] owner;
        [XmlElement("triggerduration")]
        public int triggerduration;

        public CalendarDisplayAlarmRecord()
        {
        }

        public override void ParseKey(string key)
        {
            string[] parts = key.Split('/');
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out et);
            }
        }

        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4925), et);
        }

        [XmlIgnore]
        public int CalendarEventId
        {
            get
            {
                if (owner != null)
                {
                    if (owner.Length > 0)
                    {
                        string[] parts = owner[0].Split('/');
                        if (parts.Length == 2)
                        {
                            return int.Parse(parts[1]);
                        }
                        return 0;
                    }
                }
                return 0;
            }
            set
            {
                // The owner reference is built with type number 2, while the recurrence setter
                // below uses 3.
                owner = new string[] { string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4939), 2, value) };
            }
        }
    }

    class CalendarRecurrenceRecord : OEF
    {
        [XmlElement("frequency")]
        public string frequency;
        [XmlElement("owner")]
        public string[] owner;
        [XmlElement("until")]
        public DateTime? until;
        [XmlElement("bymonthday")]
        public int[] bymonthday;
        [XmlElement("bydaydays")]
        public string[] bydaydays;
        [XmlElement("bydayfreq")]
        public int[] bydayfreq;
        /// <summary>
        /// Defaults to 1 when the XML omits the interval.
        /// </summary>
        [XmlElement("interval")]
        public int interval = 1;

        public CalendarRecurrenceRecord()
        {
        }

        public override void ParseKey(string key)
        {
            string[] parts = key.Split('/');
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out et);
            }
        }

        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4925), et);
        }

        [XmlIgnore]
        public int CalendarEventId
        {
            get
            {
                if (owner != null)
                {
                    if (owner.Length > 0)
                    {
                        string[] parts = owner[0].Split('/');
                        if (parts.Length == 2)
                        {
                            // "a/8" gives 8 and links the recurrence to event 8; a non-numeric
                            // second part makes int.Parse throw.
                            return int.Parse(parts[1]);
                        }
                        return 0;
                    }
                }
                return 0;
            }
            set
            {
                owner = new string[] { string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4939), 3, value) };
            }
        }
    }
}
