using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A copy of a database holding the device's reminders, in one of two layouts:
    /// Calendar.sqlitedb (before iOS 13: reminders are the CalendarItem rows of entity_type 3, in
    /// the calendar that is their list, with "Recurrence" rows and a "Location"), or a store of
    /// the Reminders app (iOS 13 and later, one Core Data store per account: ZREMCDREMINDER rows in
    /// the lists of ZREMCDBASELIST). Times are seconds since 2001. Writes are kept in a transaction
    /// until Commit.
    /// The repeat fields: Repeat is the frequency (0 none, 1 daily, 2 weekly, 3 monthly, 4 yearly),
    /// RepeatInterval its interval, RepeatWeekDay the week days of the rule (bit 0 Sunday to bit 6
    /// Saturday), RepeatWeekOfMonth the week of the month they are taken in (negative from the
    /// end, 0 every week), RepeatDays the day of the month, EndRepeatTime the rule's end.
    /// </summary>
    public class ReminderDB : SqliteStoreDB, IReminderDB
    {
        private const int ReminderEntityType = 3;
        private const string CalendarItem = "CalendarItem";
        private const string Reminders = "ZREMCDREMINDER";
        private const string Lists = "ZREMCDBASELIST";
        private const string Objects = "ZREMCDOBJECT";
        private static readonly string[] DayNames = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        private readonly Version version;

        public ReminderDB(string dbPath, Version version)
            : base(dbPath, true)
        {
            this.version = version;
        }

        /// <summary>The system version of the device the database comes from.</summary>
        public Version Version
        {
            get { return version; }
        }

        /// <summary>
        /// Which account a Reminders app store belongs to: Cloud when its objects carry CloudKit
        /// server records (they were synced with iCloud), Local otherwise. Unknown for a file that
        /// is no such store (Calendar.sqlitedb, or a file that is not a database at all).
        /// </summary>
        public ReminderDBType GetReminderDBType()
        {
            if (!Exists)
            {
                return ReminderDBType.Unknown;
            }
            try
            {
                if (!HasTable(Reminders))
                {
                    return ReminderDBType.Unknown;
                }
                foreach (string table in new string[] { Reminders, Lists, Objects })
                {
                    string column = FirstColumn(table, "ZCKSERVERRECORDDATA");
                    if (column != null && Db.ExecuteScalar("SELECT 1 FROM " + table + " WHERE " + column + " IS NOT NULL LIMIT 1") != null)
                    {
                        return ReminderDBType.Cloud;
                    }
                }
                return ReminderDBType.Local;
            }
            catch (SQLiteException)
            {
                return ReminderDBType.Unknown;
            }
        }

        /// <summary>
        /// The reminders: with <paramref name="remindersStore"/> those of a Reminders app store
        /// (iOS 13 and later), otherwise those of Calendar.sqlitedb. Null when the database has no
        /// reminders table of that layout.
        /// </summary>
        public IEnumerable<BaseIOSReminderRecord> GetItems(bool remindersStore)
        {
            if (remindersStore ? !HasTable(Reminders) : !HasTable(CalendarItem))
            {
                return null;
            }
            return remindersStore ? GetStoreItems() : GetCalendarItems();
        }

        /// <summary>
        /// Writes the reminder by its state: an added one becomes a new row (the item takes the
        /// row's id), a changed one gets its fields again, a deleted one goes with its alarms and
        /// repeat rule. Gives the rows changed.
        /// </summary>
        public int UpdateItem(BaseIOSReminder item)
        {
            if (item.ItemState != DataItemState.Added && item.ItemState != DataItemState.Modified && item.ItemState != DataItemState.Deleted)
            {
                return 0;
            }
            BeginWrite();
            return HasTable(Reminders) ? UpdateStoreItem(item) : UpdateCalendarItem(item);
        }

        /// <summary>Deletes every reminder with its alarms and repeat rules. Gives the rows deleted.</summary>
        public int ClearAll()
        {
            BeginWrite();
            if (HasTable(Reminders))
            {
                return Db.ExecuteNonQuery("DELETE FROM " + Reminders);
            }
            int count = 0;
            foreach (long id in Db.ExecuteList<long>("SELECT ROWID FROM CalendarItem WHERE entity_type = @type",
                new SQLiteParameter("@type", ReminderEntityType)))
            {
                count += DeleteCalendarItem(id);
            }
            return count;
        }

        private List<BaseIOSReminderRecord> GetCalendarItems()
        {
            List<BaseIOSReminderRecord> list = new List<BaseIOSReminderRecord>();
            bool hasLocation = HasColumn(CalendarItem, "location_id") && HasTable("Location");
            string sql = "SELECT i.ROWID, i.summary, i.description, c.title, " + Select("i", FirstColumn(CalendarItem, "creation_date")) + ", "
                + Select("i", FirstColumn(CalendarItem, "last_modified")) + ", " + Select("i", FirstColumn(CalendarItem, "due_date")) + ", "
                + Select("i", FirstColumn(CalendarItem, "priority")) + ", "
                + (hasLocation ? "l.title, " + Select("l", FirstColumn("Location", "address")) : "NULL, NULL")
                + " FROM CalendarItem i LEFT JOIN Calendar c ON c.ROWID = i.calendar_id"
                + (hasLocation ? " LEFT JOIN Location l ON l.ROWID = i.location_id" : string.Empty)
                + " WHERE i.entity_type = @type ORDER BY i.ROWID";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@type", ReminderEntityType)))
            {
                while (reader.Read())
                {
                    BaseIOSReminderRecord record = new BaseIOSReminderRecord();
                    record.id = reader.GetInt32(0);
                    record.title = Text(reader, 1);
                    record.description = Text(reader, 2);
                    record.list = Text(reader, 3);
                    record.addedtime = Date2001(reader, 4);
                    record.modifiedtime = Date2001(reader, 5);
                    record.duetime = Date2001(reader, 6);
                    record.priority = Int(reader, 7);
                    record.locationTitle = Text(reader, 8);
                    record.location = Text(reader, 9) ?? record.locationTitle;
                    list.Add(record);
                }
            }
            if (HasTable("Recurrence"))
            {
                foreach (BaseIOSReminderRecord record in list)
                {
                    ReadRecurrence(record);
                }
            }
            return list;
        }

        private List<BaseIOSReminderRecord> GetStoreItems()
        {
            List<BaseIOSReminderRecord> list = new List<BaseIOSReminderRecord>();
            string listColumn = FirstColumn(Reminders, "ZLIST");
            bool hasLists = listColumn != null && HasTable(Lists);
            string sql = "SELECT r.Z_PK, r.ZTITLE, " + Select("r", FirstColumn(Reminders, "ZNOTES")) + ", "
                + (hasLists ? Select("l", FirstColumn(Lists, "ZNAME")) : "NULL") + ", "
                + Select("r", FirstColumn(Reminders, "ZCREATIONDATE")) + ", " + Select("r", FirstColumn(Reminders, "ZLASTMODIFIEDDATE")) + ", "
                + Select("r", FirstColumn(Reminders, "ZDUEDATE")) + ", " + Select("r", FirstColumn(Reminders, "ZPRIORITY")) + ", "
                + Select("r", FirstColumn(Reminders, "ZFLAGGED"))
                + " FROM " + Reminders + " r" + (hasLists ? " LEFT JOIN " + Lists + " l ON l.Z_PK = r." + listColumn : string.Empty)
                + (HasColumn(Reminders, "ZMARKEDFORDELETION") ? " WHERE ifnull(r.ZMARKEDFORDELETION, 0) = 0" : string.Empty)
                + " ORDER BY r.Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    BaseIOSReminderRecord record = new BaseIOSReminderRecord();
                    record.id = reader.GetInt32(0);
                    record.title = Text(reader, 1);
                    record.description = Text(reader, 2);
                    record.list = Text(reader, 3);
                    record.addedtime = Date2001(reader, 4);
                    record.modifiedtime = Date2001(reader, 5);
                    record.duetime = Date2001(reader, 6);
                    record.priority = Int(reader, 7);
                    record.flagged = Int(reader, 8) != 0;
                    list.Add(record);
                }
            }
            return list;
        }

        private void ReadRecurrence(BaseIOSReminderRecord record)
        {
            string sql = "SELECT frequency, interval, " + Select(null, FirstColumn("Recurrence", "end_date")) + ", "
                + Select(null, FirstColumn("Recurrence", "specifier")) + " FROM Recurrence WHERE owner_id = @id ORDER BY ROWID LIMIT 1";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@id", record.id)))
            {
                if (!reader.Read())
                {
                    return;
                }
                record.repeat = Int(reader, 0);
                record.repeatInterval = Int(reader, 1);
                record.endrepeattime = Date2001(reader, 2);
                ParseSpecifier(Text(reader, 3), record);
            }
        }

        /// <summary>Reads "D=0MO,0TU;M=15" ("D=+2SU" for the second Sunday) into the record's repeat fields.</summary>
        private static void ParseSpecifier(string specifier, BaseIOSReminderRecord record)
        {
            if (string.IsNullOrEmpty(specifier))
            {
                return;
            }
            foreach (string part in specifier.Split(';'))
            {
                if (part.StartsWith("D=", StringComparison.Ordinal))
                {
                    foreach (string day in part.Substring(2).Split(','))
                    {
                        if (day.Length < 2)
                        {
                            continue;
                        }
                        int index = Array.IndexOf(DayNames, day.Substring(day.Length - 2));
                        if (index >= 0)
                        {
                            record.repeatWeekDay |= 1 << index;
                        }
                        int week;
                        if (day.Length > 2 && int.TryParse(day.Substring(0, day.Length - 2), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out week) && week != 0)
                        {
                            record.repeatWeekOfMonth = week;
                        }
                    }
                }
                else if (part.StartsWith("M=", StringComparison.Ordinal))
                {
                    int day;
                    if (int.TryParse(part.Substring(2).Split(',')[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out day))
                    {
                        record.repeatDays = day;
                    }
                }
            }
        }

        /// <summary>The specifier of the item's repeat fields; null when they name no days.</summary>
        private static string Specifier(BaseIOSReminder item)
        {
            List<string> parts = new List<string>();
            if (item.RepeatWeekDay != 0)
            {
                List<string> days = new List<string>();
                for (int i = 0; i < DayNames.Length; i++)
                {
                    if ((item.RepeatWeekDay & (1 << i)) != 0)
                    {
                        days.Add(item.RepeatWeekOfMonth.ToString("+0;-0;0", CultureInfo.InvariantCulture) + DayNames[i]);
                    }
                }
                parts.Add("D=" + string.Join(",", days.ToArray()));
            }
            if (item.RepeatDays != 0)
            {
                parts.Add("M=" + item.RepeatDays.ToString(CultureInfo.InvariantCulture));
            }
            return parts.Count == 0 ? null : string.Join(";", parts.ToArray());
        }

        private int UpdateCalendarItem(BaseIOSReminder item)
        {
            if (item.ItemState == DataItemState.Deleted)
            {
                return DeleteCalendarItem(item.Id);
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["summary"] = item.Title ?? string.Empty;
            values["description"] = item.Description;
            values["calendar_id"] = CalendarOf(item.List);
            values["last_modified"] = ToDate2001(item.ModifiedTime == DateTime.MinValue ? DateTime.Now : item.ModifiedTime);
            values["due_date"] = ToDate2001(item.DueTime);
            values["due_tz"] = item.DueTime == DateTime.MinValue ? (object)DBNull.Value : TimeZoneInfo.Local.Id;
            values["due_all_day"] = 0;
            values["priority"] = item.Priority;
            values["has_recurrences"] = item.Repeat > 0 ? 1 : 0;
            if (HasColumn(CalendarItem, "location_id") && HasTable("Location"))
            {
                values["location_id"] = SaveLocation(item);
            }
            int count;
            if (item.ItemState == DataItemState.Added)
            {
                string uuid = Guid.NewGuid().ToString().ToUpperInvariant();
                values["entity_type"] = ReminderEntityType;
                values["creation_date"] = ToDate2001(item.AddedTime == DateTime.MinValue ? DateTime.Now : item.AddedTime);
                values["UUID"] = uuid;
                values["unique_identifier"] = uuid;
                count = Write(CalendarItem, values, null);
                if (count > 0)
                {
                    item.Id = (int)Db.GetLastInsertRowId();
                }
            }
            else
            {
                count = Write(CalendarItem, values, "ROWID = @id", new SQLiteParameter("@id", item.Id));
            }
            if (count > 0 && HasTable("Recurrence"))
            {
                SaveRecurrence(item);
            }
            return count;
        }

        private void SaveRecurrence(BaseIOSReminder item)
        {
            Db.ExecuteNonQuery("DELETE FROM Recurrence WHERE owner_id = @id", new SQLiteParameter("@id", item.Id));
            if (item.Repeat <= 0)
            {
                return;
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["owner_id"] = item.Id;
            values["frequency"] = item.Repeat;
            values["interval"] = item.RepeatInterval > 0 ? item.RepeatInterval : 1;
            values["end_date"] = ToDate2001(item.EndRepeatTime);
            values["specifier"] = Specifier(item);
            values["week_start"] = 0;
            values["UUID"] = Guid.NewGuid().ToString().ToUpperInvariant();
            Write("Recurrence", values, null);
        }

        /// <summary>The Location row of the item's place (updated or made); NULL for no place.</summary>
        private object SaveLocation(BaseIOSReminder item)
        {
            string title = string.IsNullOrEmpty(item.LocationTitle) ? item.Location : item.LocationTitle;
            if (string.IsNullOrEmpty(title))
            {
                return DBNull.Value;
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["title"] = title;
            values["address"] = item.Location;
            object current = item.ItemState == DataItemState.Added ? null
                : Db.ExecuteScalar("SELECT location_id FROM CalendarItem WHERE ROWID = @id", new SQLiteParameter("@id", item.Id));
            if (current != null && current != DBNull.Value)
            {
                Write("Location", values, "ROWID = @loc", new SQLiteParameter("@loc", current));
                return current;
            }
            Write("Location", values, null);
            return Db.GetLastInsertRowId();
        }

        /// <summary>
        /// The calendar named like the list; else the one the other reminders are in; else the
        /// first calendar.
        /// </summary>
        private object CalendarOf(string listName)
        {
            object id = null;
            if (!string.IsNullOrEmpty(listName))
            {
                id = Db.ExecuteScalar("SELECT ROWID FROM Calendar WHERE title = @title ORDER BY ROWID LIMIT 1", new SQLiteParameter("@title", listName));
            }
            if (id == null)
            {
                id = Db.ExecuteScalar("SELECT calendar_id FROM CalendarItem WHERE entity_type = @type AND calendar_id IS NOT NULL ORDER BY ROWID LIMIT 1",
                    new SQLiteParameter("@type", ReminderEntityType));
            }
            if (id == null)
            {
                id = Db.ExecuteScalar("SELECT ROWID FROM Calendar ORDER BY ROWID LIMIT 1");
            }
            return id ?? DBNull.Value;
        }

        private int DeleteCalendarItem(long id)
        {
            SQLiteParameter owner = new SQLiteParameter("@id", id);
            int count = 0;
            if (HasTable("Alarm"))
            {
                string alarmOwner = FirstColumn("Alarm", "calendaritem_owner_id", "owner_id");
                if (alarmOwner != null)
                {
                    count += Db.ExecuteNonQuery("DELETE FROM Alarm WHERE " + alarmOwner + " = @id", owner);
                }
            }
            if (HasTable("Recurrence"))
            {
                count += Db.ExecuteNonQuery("DELETE FROM Recurrence WHERE owner_id = @id", owner);
            }
            count += Db.ExecuteNonQuery("DELETE FROM CalendarItem WHERE ROWID = @id", owner);
            return count;
        }

        private int UpdateStoreItem(BaseIOSReminder item)
        {
            if (item.ItemState == DataItemState.Deleted)
            {
                return Db.ExecuteNonQuery("DELETE FROM " + Reminders + " WHERE Z_PK = @id", new SQLiteParameter("@id", item.Id));
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["ZTITLE"] = item.Title ?? string.Empty;
            values["ZNOTES"] = item.Description;
            values["ZDUEDATE"] = ToDate2001(item.DueTime);
            values["ZPRIORITY"] = item.Priority;
            values["ZFLAGGED"] = item.IsFlagged ? 1 : 0;
            values["ZLASTMODIFIEDDATE"] = ToDate2001(item.ModifiedTime == DateTime.MinValue ? DateTime.Now : item.ModifiedTime);
            string listColumn = FirstColumn(Reminders, "ZLIST");
            if (listColumn != null && HasTable(Lists))
            {
                object list = string.IsNullOrEmpty(item.List) ? null
                    : Db.ExecuteScalar("SELECT Z_PK FROM " + Lists + " WHERE ZNAME = @name ORDER BY Z_PK LIMIT 1", new SQLiteParameter("@name", item.List));
                if (list == null)
                {
                    list = Db.ExecuteScalar("SELECT " + listColumn + " FROM " + Reminders + " WHERE " + listColumn + " IS NOT NULL ORDER BY Z_PK LIMIT 1")
                        ?? Db.ExecuteScalar("SELECT Z_PK FROM " + Lists + " ORDER BY Z_PK LIMIT 1");
                }
                if (list != null)
                {
                    values[listColumn] = list;
                }
            }
            if (item.ItemState == DataItemState.Modified)
            {
                return Write(Reminders, values, "Z_PK = @id", new SQLiteParameter("@id", item.Id));
            }
            long pk = MaxOf(Reminders, "Z_PK") + 1;
            values["Z_PK"] = pk;
            values["Z_ENT"] = EntityId("REMCDReminder");
            values["Z_OPT"] = 1;
            values["ZCREATIONDATE"] = ToDate2001(item.AddedTime == DateTime.MinValue ? DateTime.Now : item.AddedTime);
            values["ZCOMPLETED"] = 0;
            values["ZMARKEDFORDELETION"] = 0;
            values["ZCKIDENTIFIER"] = Guid.NewGuid().ToString().ToUpperInvariant();
            int count = Write(Reminders, values, null);
            if (count > 0)
            {
                RaiseMaxPK("REMCDReminder", pk);
                item.Id = (int)pk;
            }
            return count;
        }
    }
}
