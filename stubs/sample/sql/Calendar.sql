-- device path: /var/mobile/Library/Calendar/Calendar.sqlitedb
-- Stand-in for the iPhone (there is no device here): the sample calendar database (iOS 9+ layout),
-- with the tables and columns ZALRELIN.Device.Base.CalendarDB reads and writes: Store, Calendar,
-- CalendarItem (events; entity_type 3 are the reminders Base/ReminderDB reads and writes, in the
-- calendar "Reminders"), Location, Alarm (calendaritem_owner_id), Recurrence; the same events as
-- sync/com.apple.Calendars.plist. Dates are seconds since 2001-01-01 UTC; start_tz "_float" is a
-- wall-clock (all-day) time.
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE Store (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, default_alarm_offset INTEGER, type INTEGER,
    constraint_path TEXT, disabled INTEGER, external_id TEXT, persistent_id TEXT, flags INTEGER, UUID TEXT);
CREATE TABLE Calendar (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, store_id INTEGER, title TEXT, flags INTEGER,
    color TEXT, type TEXT, supported_entity_types INTEGER, external_id TEXT, external_mod_tag TEXT,
    external_id_tag TEXT, external_rep BLOB, display_order INTEGER, UUID TEXT, shared_owner_name TEXT,
    shared_owner_address TEXT, sharing_status INTEGER, sharing_invitation_response INTEGER, published_URL TEXT,
    is_published INTEGER, invitation_status INTEGER, sync_token TEXT, self_identity_id INTEGER, owner_identity_id INTEGER,
    notes TEXT, bookmark BLOB, self_identity_email TEXT, owner_identity_email TEXT, subcal_account_id TEXT);
CREATE TABLE Location (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, address TEXT, latitude REAL,
    longitude REAL, reference_frame INTEGER, radius REAL, item_owner_id INTEGER, alarm_owner_id INTEGER,
    route_type TEXT, external_rep BLOB, map_kit_handle BLOB);
CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, location_id INTEGER,
    description TEXT, start_date REAL, start_tz TEXT, end_date REAL, all_day INTEGER, calendar_id INTEGER,
    orig_item_id INTEGER, orig_date REAL, organizer_id INTEGER, self_attendee_id INTEGER, status INTEGER,
    invitation_status INTEGER, availability INTEGER, privacy_level INTEGER, url TEXT, last_modified REAL,
    sequence_num INTEGER, birthday_id INTEGER, modified_properties INTEGER, external_tracking_status INTEGER,
    external_id TEXT, external_mod_tag TEXT, unique_identifier TEXT, external_schedule_id TEXT, external_rep BLOB,
    response_comment TEXT, hidden INTEGER, has_recurrences INTEGER, has_attendees INTEGER, UUID TEXT,
    entity_type INTEGER, priority INTEGER, due_date REAL, due_tz TEXT, due_all_day INTEGER, completion_date REAL,
    creation_date REAL, conference TEXT, display_order INTEGER, created_by_id INTEGER, modified_by_id INTEGER,
    shared_item_created_date REAL, shared_item_created_tz TEXT, shared_item_modified_date REAL,
    shared_item_modified_tz TEXT, invitation_changed_properties INTEGER, default_alarm_removed INTEGER,
    phantom_master INTEGER, participation_status_modified_date REAL, has_alarms INTEGER);
CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, trigger_date INTEGER, trigger_interval INTEGER,
    type INTEGER, proximity INTEGER, disabled INTEGER, external_id TEXT, external_mod_tag TEXT, external_rep BLOB,
    calendaritem_owner_id INTEGER, calendar_owner_id INTEGER, location_id INTEGER, UUID TEXT, acknowledged REAL,
    default_alarm INTEGER, snoozed_alarm_owner_id INTEGER);
CREATE TABLE Recurrence (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, frequency INTEGER, interval INTEGER,
    week_start INTEGER, count INTEGER, cached_end_date REAL, cached_end_date_tz TEXT, end_date REAL,
    specifier TEXT, owner_id INTEGER, external_id TEXT, external_mod_tag TEXT, external_id_tag TEXT,
    external_rep BLOB, UUID TEXT);
INSERT INTO _SqliteDatabaseProperties VALUES ('_ClientVersion', '16');
INSERT INTO Store (ROWID, name, type, disabled, UUID) VALUES (1, 'Default', 0, 0, '9F1E2D3C-0001-4B5A-8C7D-000000000001');
INSERT INTO Store (ROWID, name, type, disabled, UUID) VALUES (2, 'Other', 5, 0, '9F1E2D3C-0002-4B5A-8C7D-000000000002');
INSERT INTO Calendar (ROWID, store_id, title, flags, color, type, supported_entity_types, external_id, display_order, UUID)
    VALUES (1, 1, 'Home', 0, '#1BADF8FF', 'local', 4, NULL, 0, '2C3D4E5F-0001-4A6B-8C7D-000000000001');
INSERT INTO Calendar (ROWID, store_id, title, flags, color, type, supported_entity_types, external_id, display_order, UUID)
    VALUES (2, 1, 'Work', 0, '#CC73E1FF', 'local', 4, NULL, 1, '2C3D4E5F-0002-4A6B-8C7D-000000000002');
INSERT INTO Calendar (ROWID, store_id, title, flags, type, supported_entity_types, UUID)
    VALUES (3, 1, 'Reminders', 0, 'local', 8, '2C3D4E5F-0003-4A6B-8C7D-000000000003');
INSERT INTO Location (ROWID, title, item_owner_id) VALUES (1, 'Room 101', 1);
INSERT INTO CalendarItem (ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id,
    orig_item_id, orig_date, status, invitation_status, availability, privacy_level, url, unique_identifier, UUID,
    entity_type, has_recurrences, has_alarms, creation_date, last_modified)
    VALUES (1, 'Team meeting', 1, 'Weekly planning', 585972000, 'Asia/Shanghai', 585975600, 0, 2, 0, 0, 1, 0, 0, 0, NULL,
    '6A7B8C9D-0001-4E0F-8A1B-000000000001', '6A7B8C9D-0001-4E0F-8A1B-000000000001', 2, 1, 1, 585900000, 585900000);
INSERT INTO CalendarItem (ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id,
    orig_item_id, orig_date, status, invitation_status, availability, privacy_level, url, unique_identifier, UUID,
    entity_type, has_recurrences, has_alarms, creation_date, last_modified)
    VALUES (2, 'Birthday party', 0, NULL, 586137600, '_float', 586223999, 1, 1, 0, 0, 0, 0, 1, 0, 'https://example.com/party',
    '6A7B8C9D-0002-4E0F-8A1B-000000000002', '6A7B8C9D-0002-4E0F-8A1B-000000000002', 2, 0, 0, 585900000, 585900000);
INSERT INTO CalendarItem (ROWID, summary, calendar_id, start_date, end_date, all_day, UUID, unique_identifier, entity_type, due_date)
    VALUES (3, 'Buy milk', 3, NULL, NULL, 0, '6A7B8C9D-0003-4E0F-8A1B-000000000003', '6A7B8C9D-0003-4E0F-8A1B-000000000003', 3, 586100000);
INSERT INTO CalendarItem (ROWID, summary, calendar_id, start_date, end_date, all_day, UUID, unique_identifier, entity_type, due_date, priority)
    VALUES (4, 'Call the plumber', 3, NULL, NULL, 0, '6A7B8C9D-0004-4E0F-8A1B-000000000004', '6A7B8C9D-0004-4E0F-8A1B-000000000004', 3, 586190000, 1);
INSERT INTO Alarm (ROWID, trigger_interval, type, calendaritem_owner_id, UUID) VALUES (1, -900, 0, 1, '7B8C9D0E-0001-4F1A-8B2C-000000000001');
INSERT INTO Recurrence (ROWID, frequency, interval, week_start, count, end_date, specifier, owner_id, UUID)
    VALUES (1, 2, 1, 0, 0, NULL, NULL, 1, '8C9D0E1F-0001-4A2B-8C3D-000000000001');
