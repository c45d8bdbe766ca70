using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The device's Calendar.sqlitedb pulled to the computer: calendars ("Calendar" with their
    /// "Store"), events ("CalendarItem", reminders excluded), their recurrence ("Recurrence") and
    /// alarms ("Alarm"). Times are kept as seconds since 2001 in UTC, all-day times as floating
    /// wall-clock times (start_tz "_float"). Columns that older system versions lack are left out.
    /// The connection is closed after each call, so the file can be uploaded without disposing.
    /// </summary>
    public class CalendarDB : ICalendarDB
    {
        /// <summary>entity_type of a reminder in CalendarItem; every other item is an event.</summary>
        private const int ReminderEntityType = 3;
        /// <summary>entity_type of an event in CalendarItem.</summary>
        private const int EventEntityType = 2;
        private const string FloatingTimeZone = "_float";

        private readonly Version version;
        private readonly SqliteHelper db;
        private readonly Dictionary<string, HashSet<string>> columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public CalendarDB(Version version, string dbPath)
        {
            this.version = version;
            this.db = new SqliteHelper(dbPath);
        }

        /// <summary>The system version of the device the database comes from.</summary>
        public Version Version
        {
            get { return version; }
        }

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// Every calendar with the name and type of its store ("LOCAL", "Subscribed Calendars", ...).
        /// </summary>
        public IEnumerable<BaseCalendarRecord> GetCalendars()
        {
            List<BaseCalendarRecord> list = new List<BaseCalendarRecord>();
            try
            {
                bool hasStore = HasTable("Store");
                string sql = "SELECT c.ROWID, c.title, " + Column("Calendar", "external_id", "c") + ", "
                    + (hasStore ? "s.name, s.type" : "NULL, NULL") + ", " + Column("Calendar", "UUID", "c")
                    + " FROM Calendar c" + (hasStore ? " LEFT JOIN Store s ON s.ROWID = c.store_id" : string.Empty)
                    + " ORDER BY c.ROWID";
                using (SQLiteDataReader reader = db.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        BaseCalendarRecord record = new BaseCalendarRecord();
                        record.id = reader.GetInt32(0);
                        record.title = Text(reader, 1);
                        record.external_id = Text(reader, 2);
                        record.accountName = Text(reader, 3);
                        record.accountType = reader.IsDBNull(4) ? "LOCAL" : StoreTypeName(reader.GetInt32(4));
                        record.syncId = Text(reader, 5);
                        list.Add(record);
                    }
                }
            }
            finally
            {
                db.Close();
            }
            return list;
        }

        /// <summary>
        /// Every event with its calendar, location and first recurrence rule.
        /// </summary>
        public IEnumerable<BaseCalendarEventRecord> GetEvents()
        {
            List<BaseCalendarEventRecord> list = new List<BaseCalendarEventRecord>();
            try
            {
                string location = HasColumn("CalendarItem", "location_id") && HasTable("Location")
                    ? "(SELECT title FROM Location WHERE ROWID = i.location_id)"
                    : Column("CalendarItem", "location", "i");
                bool hasStore = HasTable("Store");
                string sql = "SELECT i.ROWID, i.calendar_id, c.title, i.summary, " + location + ", i.description, "
                    + Column("CalendarItem", "url", "i") + ", i.all_day, i.start_date, i.end_date, "
                    + Column("CalendarItem", "start_tz", "i") + ", " + Column("CalendarItem", "status", "i") + ", "
                    + Column("CalendarItem", "availability", "i") + ", " + Column("CalendarItem", "privacy_level", "i") + ", "
                    + Column("CalendarItem", "orig_item_id", "i") + ", " + Column("CalendarItem", "orig_date", "i") + ", "
                    + Column("CalendarItem", "invitation_status", "i") + ", " + SyncIdColumn("i") + ", "
                    + (hasStore ? "s.name, s.type" : "NULL, NULL") + ", "
                    + "(SELECT count(*) FROM Alarm WHERE " + AlarmOwnerColumn() + " = i.ROWID)"
                    + " FROM CalendarItem i LEFT JOIN Calendar c ON c.ROWID = i.calendar_id"
                    + (hasStore ? " LEFT JOIN Store s ON s.ROWID = c.store_id" : string.Empty)
                    + (HasColumn("CalendarItem", "entity_type") ? " WHERE ifnull(i.entity_type, 0) <> " + ReminderEntityType : string.Empty)
                    + " ORDER BY i.ROWID";
                using (SQLiteDataReader reader = db.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        BaseCalendarEventRecord record = new BaseCalendarEventRecord();
                        record.Id = reader.GetInt32(0);
                        record.CalendarId = Int(reader, 1);
                        record.CalendarName = Text(reader, 2);
                        record.Title = Text(reader, 3);
                        record.Place = Text(reader, 4);
                        record.Description = Text(reader, 5);
                        record.Notes = Text(reader, 6);
                        record.AllDay = Int(reader, 7) != 0;
                        bool floating = record.AllDay || string.Equals(Text(reader, 10), FloatingTimeZone, StringComparison.Ordinal);
                        record.StartTime = FromDB(reader, 8, floating);
                        record.EndTime = FromDB(reader, 9, floating);
                        record.Duration = record.EndTime > record.StartTime ? record.EndTime - record.StartTime : TimeSpan.Zero;
                        record.Status = (CalendarEventStatus)Int(reader, 11);
                        record.IsTransparency = Int(reader, 12) == 1 ? CalendarEventTransparency.Free : CalendarEventTransparency.Busy;
                        record.Visibility = (CalendarEventVisibility)Int(reader, 13);
                        record.OriginID = Int(reader, 14);
                        record.OriginDate = record.OriginID != 0 ? FromDB(reader, 15, floating) : DateTime.MinValue;
                        record.InviteStatus = Int(reader, 16);
                        record.SyncId = Text(reader, 17);
                        record.AccountName = Text(reader, 18);
                        record.AccountType = reader.IsDBNull(19) ? "LOCAL" : StoreTypeName(reader.GetInt32(19));
                        record.HasAlarm = Int(reader, 20) > 0;
                        list.Add(record);
                    }
                }
                foreach (BaseCalendarEventRecord record in list)
                {
                    ReadRecurrence(record);
                }
            }
            finally
            {
                db.Close();
            }
            return list;
        }

        /// <summary>
        /// The alarms of an event; minutes is the alarm's offset from the start in minutes
        /// (negative before the start).
        /// </summary>
        public IEnumerable<BaseReminderItemRecord> GetEventReminders(int eventId)
        {
            List<BaseReminderItemRecord> list = new List<BaseReminderItemRecord>();
            try
            {
                string sql = "SELECT ROWID, trigger_interval, " + Column("Alarm", "UUID", null)
                    + " FROM Alarm WHERE " + AlarmOwnerColumn() + " = @owner ORDER BY ROWID";
                using (SQLiteDataReader reader = db.ExecuteReader(sql, new SQLiteParameter("@owner", eventId)))
                {
                    while (reader.Read())
                    {
                        BaseReminderItemRecord record = new BaseReminderItemRecord();
                        record.id = reader.GetInt32(0);
                        record.minutes = (reader.IsDBNull(1) ? 0L : Convert.ToInt64(reader.GetValue(1))) / 60;
                        record.SyncId = Text(reader, 2);
                        list.Add(record);
                    }
                }
            }
            finally
            {
                db.Close();
            }
            return list;
        }

        /// <summary>
        /// Writes the changes of both lists in one transaction: calendars first (events refer to
        /// them), then events with their recurrence and alarms. Added rows keep the item's id as
        /// their ROWID, so the events of a new calendar find it. False when the database can't be
        /// written; nothing is kept then.
        /// </summary>
        public bool SaveCalendar(IEnumerable<ICalendar> calendars, IEnumerable<ICalendarEvent> events)
        {
            try
            {
                db.Open();
                using (SQLiteTransaction transaction = db.Connection.BeginTransaction())
                {
                    foreach (ICalendar calendar in calendars)
                    {
                        DataItem item = calendar as DataItem;
                        if (item != null && item.HasChange)
                        {
                            SaveCalendarRow(calendar, item.ItemState);
                        }
                    }
                    foreach (ICalendarEvent calendarEvent in events)
                    {
                        DataItem item = calendarEvent as DataItem;
                        if (item != null && (item.HasChange || HasChange(calendarEvent.Reminders)))
                        {
                            SaveEventRow(calendarEvent, item.ItemState);
                        }
                    }
                    transaction.Commit();
                }
                return true;
            }
            catch (SQLiteException ex)
            {
                Loger.Error("<CalendarDB> SaveCalendar failed: " + ex.Message);
                return false;
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>
        /// Deletes every event with its recurrence and alarms; the calendars stay, and so do the
        /// reminders (entity_type 3) kept in the same table. False when the database can't be written.
        /// </summary>
        public bool ClearAll()
        {
            try
            {
                db.Open();
                using (SQLiteTransaction transaction = db.Connection.BeginTransaction())
                {
                    string events = "SELECT ROWID FROM CalendarItem"
                        + (HasColumn("CalendarItem", "entity_type") ? " WHERE ifnull(entity_type, 0) <> " + ReminderEntityType : string.Empty);
                    db.ExecuteNonQuery("DELETE FROM Alarm WHERE " + AlarmOwnerColumn() + " IN (" + events + ")");
                    db.ExecuteNonQuery("DELETE FROM Recurrence WHERE owner_id IN (" + events + ")");
                    db.ExecuteNonQuery("DELETE FROM CalendarItem WHERE ROWID IN (" + events + ")");
                    transaction.Commit();
                }
                return true;
            }
            catch (SQLiteException ex)
            {
                Loger.Error("<CalendarDB> ClearAll failed: " + ex.Message);
                return false;
            }
            finally
            {
                db.Close();
            }
        }

        private void SaveCalendarRow(ICalendar calendar, DataItemState state)
        {
            SQLiteParameter id = new SQLiteParameter("@id", calendar.Id);
            switch (state)
            {
            case DataItemState.Added:
                {
                    string names = "ROWID, title";
                    string values = "@id, @title";
                    List<SQLiteParameter> parameters = new List<SQLiteParameter> { id, new SQLiteParameter("@title", calendar.Title ?? string.Empty) };
                    if (HasColumn("Calendar", "store_id"))
                    {
                        names += ", store_id";
                        values += ", @store";
                        parameters.Add(new SQLiteParameter("@store", LocalStoreId()));
                    }
                    if (HasColumn("Calendar", "UUID"))
                    {
                        names += ", UUID";
                        values += ", @uuid";
                        parameters.Add(new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpperInvariant()));
                    }
                    db.ExecuteNonQuery("INSERT OR REPLACE INTO Calendar (" + names + ") VALUES (" + values + ")", parameters.ToArray());
                    break;
                }
            case DataItemState.Modified:
                db.ExecuteNonQuery("UPDATE Calendar SET title = @title WHERE ROWID = @id", id, new SQLiteParameter("@title", calendar.Title ?? string.Empty));
                break;
            case DataItemState.Deleted:
                {
                    string events = "SELECT ROWID FROM CalendarItem WHERE calendar_id = @id";
                    db.ExecuteNonQuery("DELETE FROM Alarm WHERE " + AlarmOwnerColumn() + " IN (" + events + ")", id);
                    db.ExecuteNonQuery("DELETE FROM Recurrence WHERE owner_id IN (" + events + ")", id);
                    db.ExecuteNonQuery("DELETE FROM CalendarItem WHERE calendar_id = @id", id);
                    db.ExecuteNonQuery("DELETE FROM Calendar WHERE ROWID = @id", id);
                    break;
                }
            }
        }

        private void SaveEventRow(ICalendarEvent calendarEvent, DataItemState state)
        {
            SQLiteParameter id = new SQLiteParameter("@id", calendarEvent.Id);
            if (state == DataItemState.Deleted)
            {
                db.ExecuteNonQuery("DELETE FROM Alarm WHERE " + AlarmOwnerColumn() + " = @id", id);
                db.ExecuteNonQuery("DELETE FROM Recurrence WHERE owner_id = @id", id);
                db.ExecuteNonQuery("DELETE FROM CalendarItem WHERE ROWID = @id", id);
                return;
            }

            bool floating = calendarEvent.AllDay;
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["summary"] = calendarEvent.Title ?? string.Empty;
            values["description"] = calendarEvent.Description;
            values["all_day"] = calendarEvent.AllDay ? 1 : 0;
            values["start_date"] = ToDB(calendarEvent.StartTime, floating);
            values["end_date"] = ToDB(calendarEvent.EndTime, floating);
            values["calendar_id"] = calendarEvent.CalendarId;
            values["url"] = calendarEvent.Notes;
            values["start_tz"] = floating ? FloatingTimeZone : TimeZoneInfo.Local.Id;
            values["status"] = (int)calendarEvent.Status;
            values["availability"] = calendarEvent.IsTransparency == CalendarEventTransparency.Free ? 1 : 0;
            values["privacy_level"] = (int)calendarEvent.Visibility;
            values["has_recurrences"] = calendarEvent.Repeat != CalendarEventRepeatType.None ? 1 : 0;
            values["has_alarms"] = calendarEvent.Reminders != null && calendarEvent.Reminders.Count > 0 ? 1 : 0;
            if (HasColumn("CalendarItem", "location_id") && HasTable("Location"))
            {
                values["location_id"] = SaveLocation(calendarEvent.Id, calendarEvent.Place);
            }
            else
            {
                values["location"] = calendarEvent.Place;
            }
            if (state == DataItemState.Added)
            {
                values["entity_type"] = EventEntityType;
                string uuid = Guid.NewGuid().ToString().ToUpperInvariant();
                values["UUID"] = uuid;
                values["unique_identifier"] = uuid;
            }

            List<string> names = new List<string>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter> { id };
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (HasColumn("CalendarItem", pair.Key))
                {
                    names.Add(pair.Key);
                    parameters.Add(new SQLiteParameter("@" + pair.Key, pair.Value ?? DBNull.Value));
                }
            }
            if (state == DataItemState.Added)
            {
                db.ExecuteNonQuery("INSERT OR REPLACE INTO CalendarItem (ROWID, " + string.Join(", ", names.ToArray())
                    + ") VALUES (@id, @" + string.Join(", @", names.ToArray()) + ")", parameters.ToArray());
            }
            else if (state == DataItemState.Modified)
            {
                List<string> sets = new List<string>();
                foreach (string name in names)
                {
                    sets.Add(name + " = @" + name);
                }
                db.ExecuteNonQuery("UPDATE CalendarItem SET " + string.Join(", ", sets.ToArray()) + " WHERE ROWID = @id", parameters.ToArray());
            }

            SaveRecurrence(calendarEvent, floating);
            SaveAlarms(calendarEvent);
        }

        /// <summary>The recurrence row of the event, written again from the event.</summary>
        private void SaveRecurrence(ICalendarEvent calendarEvent, bool floating)
        {
            SQLiteParameter id = new SQLiteParameter("@id", calendarEvent.Id);
            db.ExecuteNonQuery("DELETE FROM Recurrence WHERE owner_id = @id", id);
            if (calendarEvent.Repeat == CalendarEventRepeatType.None)
            {
                return;
            }
            int frequency;
            switch (CalendarCommon.GetCalendarEventRepeatString(calendarEvent.Repeat))
            {
            case "DAILY":
                frequency = 1;
                break;
            case "WEEKLY":
                frequency = 2;
                break;
            case "MONTHLY":
                frequency = 3;
                break;
            default:
                frequency = 4;
                break;
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["frequency"] = frequency;
            values["interval"] = calendarEvent.Interval > 0 ? calendarEvent.Interval : 1;
            values["count"] = calendarEvent.RepeatCount;
            values["end_date"] = calendarEvent.RepeatUntilTime == DateTime.MinValue ? (object)DBNull.Value : ToDB(calendarEvent.RepeatUntilTime, floating);
            values["specifier"] = calendarEvent.Repeat == CalendarEventRepeatType.Weekday
                ? "D=0" + string.Join(",0", CalendarCommon.WORKINGDAYS) : (object)DBNull.Value;
            values["week_start"] = 0;
            if (HasColumn("Recurrence", "UUID"))
            {
                values["UUID"] = Guid.NewGuid().ToString().ToUpperInvariant();
            }
            List<string> names = new List<string>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter> { id };
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (HasColumn("Recurrence", pair.Key))
                {
                    names.Add(pair.Key);
                    parameters.Add(new SQLiteParameter("@" + pair.Key, pair.Value));
                }
            }
            db.ExecuteNonQuery("INSERT INTO Recurrence (owner_id, " + string.Join(", ", names.ToArray())
                + ") VALUES (@id, @" + string.Join(", @", names.ToArray()) + ")", parameters.ToArray());
        }

        /// <summary>
        /// The alarm rows of the event, written again from its reminders. A reminder read from
        /// this database holds minutes (GetEventReminders); an added or changed one holds seconds,
        /// as CalendarEvent.Assign and the sync save treat it. Alarms go before the start.
        /// </summary>
        private void SaveAlarms(ICalendarEvent calendarEvent)
        {
            SQLiteParameter id = new SQLiteParameter("@id", calendarEvent.Id);
            db.ExecuteNonQuery("DELETE FROM Alarm WHERE " + AlarmOwnerColumn() + " = @id", id);
            if (calendarEvent.Reminders == null)
            {
                return;
            }
            foreach (ICalendarReminderItem reminder in calendarEvent.Reminders)
            {
                DataItem item = reminder as DataItem;
                if (item != null && item.ItemState == DataItemState.Deleted)
                {
                    continue;
                }
                long seconds = item != null && item.ItemState == DataItemState.Unchanged ? reminder.Minutes * 60 : reminder.Minutes;
                string names = AlarmOwnerColumn() + ", trigger_interval";
                string values = "@id, @trigger";
                List<SQLiteParameter> parameters = new List<SQLiteParameter> { id, new SQLiteParameter("@trigger", 0 - seconds) };
                if (HasColumn("Alarm", "UUID"))
                {
                    names += ", UUID";
                    values += ", @uuid";
                    parameters.Add(new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpperInvariant()));
                }
                db.ExecuteNonQuery("INSERT INTO Alarm (" + names + ") VALUES (" + values + ")", parameters.ToArray());
            }
        }

        /// <summary>The Location row of the event's place (reused, updated or made); NULL for no place.</summary>
        private object SaveLocation(int eventId, string place)
        {
            object current = db.ExecuteScalar("SELECT location_id FROM CalendarItem WHERE ROWID = @id", new SQLiteParameter("@id", eventId));
            if (string.IsNullOrEmpty(place))
            {
                return DBNull.Value;
            }
            if (current != null && current != DBNull.Value)
            {
                db.ExecuteNonQuery("UPDATE Location SET title = @title WHERE ROWID = @loc",
                    new SQLiteParameter("@title", place), new SQLiteParameter("@loc", current));
                return current;
            }
            db.ExecuteNonQuery("INSERT INTO Location (title) VALUES (@title)", new SQLiteParameter("@title", place));
            return db.GetLastInsertRowId();
        }

        private void ReadRecurrence(BaseCalendarEventRecord record)
        {
            string sql = "SELECT frequency, interval, " + Column("Recurrence", "count", null) + ", "
                + Column("Recurrence", "end_date", null) + ", " + Column("Recurrence", "specifier", null)
                + " FROM Recurrence WHERE owner_id = @id ORDER BY ROWID LIMIT 1";
            using (SQLiteDataReader reader = db.ExecuteReader(sql, new SQLiteParameter("@id", record.Id)))
            {
                if (!reader.Read())
                {
                    record.Repeat = CalendarEventRepeatType.None;
                    return;
                }
                string frequency;
                switch (Int(reader, 0))
                {
                case 1:
                    frequency = "DAILY";
                    break;
                case 2:
                    frequency = "WEEKLY";
                    break;
                case 3:
                    frequency = "MONTHLY";
                    break;
                case 4:
                    frequency = "YEARLY";
                    break;
                default:
                    frequency = string.Empty;
                    break;
                }
                int interval = Int(reader, 1);
                record.Interval = interval > 0 ? interval : 1;
                record.RepeatCount = Int(reader, 2);
                record.RepeatUntilTime = reader.IsDBNull(3) ? DateTime.MinValue : FromDB(reader, 3, record.AllDay);
                record.Repeat = CalendarCommon.GetCalendarEventRepeatType(frequency, record.Interval, SpecifierDays(Text(reader, 4)), null);
            }
        }

        /// <summary>The day names of a "D=0MO,0TU" specifier (other parts such as "M=" are skipped).</summary>
        private static string[] SpecifierDays(string specifier)
        {
            if (string.IsNullOrEmpty(specifier))
            {
                return null;
            }
            foreach (string part in specifier.Split(';'))
            {
                if (part.StartsWith("D=", StringComparison.Ordinal))
                {
                    List<string> days = new List<string>();
                    foreach (string day in part.Substring(2).Split(','))
                    {
                        if (day.Length >= 2)
                        {
                            days.Add(day.Substring(day.Length - 2));
                        }
                    }
                    return days.ToArray();
                }
            }
            return null;
        }

        /// <summary>Store.type as the account type names the callers compare with.</summary>
        private static string StoreTypeName(int type)
        {
            switch (type)
            {
            case 0:
                return "LOCAL";
            case 1:
                return "Exchange";
            case 2:
                return "CalDAV";
            case 3:
                return "MobileMe";
            case 4:
                return "Subscribed Calendars";
            case 5:
                return "Birthdays";
            default:
                return type.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The local store new calendars go in; 0 when the database has no local store.</summary>
        private long LocalStoreId()
        {
            if (!HasTable("Store"))
            {
                return 0;
            }
            return db.ExecuteInt64Scalar("SELECT ROWID FROM Store WHERE type = 0 ORDER BY ROWID LIMIT 1");
        }

        private static bool HasChange(ICalendarReminderList reminders)
        {
            if (reminders != null)
            {
                foreach (ICalendarReminderItem reminder in reminders)
                {
                    DataItem item = reminder as DataItem;
                    if (item != null && item.HasChange)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private string AlarmOwnerColumn()
        {
            return HasColumn("Alarm", "calendaritem_owner_id") ? "calendaritem_owner_id" : "owner_id";
        }

        private string SyncIdColumn(string alias)
        {
            if (HasColumn("CalendarItem", "UUID"))
            {
                return alias + ".UUID";
            }
            return Column("CalendarItem", "unique_identifier", alias);
        }

        /// <summary>The column (prefixed by alias) when the table has it, NULL otherwise.</summary>
        private string Column(string table, string column, string alias)
        {
            if (!HasColumn(table, column))
            {
                return "NULL";
            }
            return string.IsNullOrEmpty(alias) ? column : alias + "." + column;
        }

        private bool HasTable(string table)
        {
            return GetColumns(table).Count > 0;
        }

        private bool HasColumn(string table, string column)
        {
            return GetColumns(table).Contains(column);
        }

        private HashSet<string> GetColumns(string table)
        {
            HashSet<string> set;
            if (!columns.TryGetValue(table, out set))
            {
                set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SQLiteDataReader reader = db.ExecuteReader("PRAGMA table_info(" + table + ")"))
                {
                    while (reader.Read())
                    {
                        set.Add(reader.GetString(1));
                    }
                }
                columns[table] = set;
            }
            return set;
        }

        private static string Text(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static int Int(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A stored time as local time; a floating time is the wall-clock time stored as UTC.</summary>
        private static DateTime FromDB(SQLiteDataReader reader, int index, bool floating)
        {
            if (reader.IsDBNull(index))
            {
                return DateTime.MinValue;
            }
            double seconds = Convert.ToDouble(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture);
            if (floating)
            {
                return DateTime.SpecifyKind(DateTimeUtils.DateTimeFrom2001(seconds, DateTimeKind.Utc), DateTimeKind.Local);
            }
            return DateTimeUtils.DateTimeFrom2001(seconds);
        }

        private static double ToDB(DateTime time, bool floating)
        {
            if (floating)
            {
                return DateTimeUtils.ToEpoch2001(DateTime.SpecifyKind(time, DateTimeKind.Utc));
            }
            return DateTimeUtils.ToEpoch2001(time);
        }
    }
}
