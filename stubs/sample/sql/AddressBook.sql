-- device path: /var/mobile/Library/AddressBook/AddressBook.sqlitedb
-- Stand-in for the iPhone (there is no device here): the sample address book (iOS 9+ layout), with
-- the tables and columns ZALRELIN.Device.Base.ContactDB reads: stores, contacts, groups and
-- multi-values with their labels and sub-values. Dates are seconds since 2001-01-01 UTC. The same
-- people are the mobilesync records in sample/sync/com.apple.Contacts.plist.
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE ABAccount (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, AccountIdentifier TEXT UNIQUE, DefaultSourceID INTEGER);
CREATE TABLE ABStore (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ExternalIdentifier TEXT, Type INTEGER,
    ConstraintsPath TEXT, ExternalModificationTag TEXT, ExternalSyncTag TEXT, AccountID INTEGER, Enabled INTEGER,
    SyncData BLOB, MeIdentifier INTEGER, Capabilities INTEGER, InsetTag TEXT, LastSyncDate INTEGER);
CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT,
    MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT,
    JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT, FirstSort TEXT, LastSort TEXT, CreationDate INTEGER,
    ModificationDate INTEGER, CompositeNameFallback TEXT, ExternalIdentifier TEXT, ExternalModificationTag TEXT,
    ExternalUUID TEXT, StoreID INTEGER, DisplayName TEXT, ExternalRepresentation BLOB, FirstSortSection TEXT,
    LastSortSection TEXT, FirstSortLanguageIndex INTEGER DEFAULT 2147483647, LastSortLanguageIndex INTEGER DEFAULT 2147483647,
    PersonLink INTEGER DEFAULT -1, ImageURI TEXT, IsPreferredName INTEGER DEFAULT 1, PhonemeData TEXT,
    AlternateBirthday TEXT, MapsData TEXT, FirstPronunciation TEXT, MiddlePronunciation TEXT, LastPronunciation TEXT,
    OrganizationPhonetic TEXT, OrganizationPronunciation TEXT, PreviousFamilyName TEXT, PreferredLikenessSource TEXT,
    PreferredPersonaIdentifier TEXT, GUID TEXT);
CREATE TABLE ABGroup (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ExternalIdentifier TEXT, StoreID INTEGER,
    ExternalModificationTag TEXT, ExternalRepresentation BLOB, ExternalUUID TEXT, guid TEXT);
CREATE TABLE ABGroupMembers (UID INTEGER PRIMARY KEY, group_id INTEGER, member_type INTEGER, member_id INTEGER,
    UNIQUE(group_id, member_type, member_id));
CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER,
    label INTEGER, value TEXT, guid TEXT);
CREATE TABLE ABMultiValueLabel (value TEXT, UNIQUE(value));
CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT, UNIQUE(parent_id, key));
CREATE TABLE ABMultiValueEntryKey (value TEXT, UNIQUE(value));
INSERT INTO _SqliteDatabaseProperties VALUES ('__ABVersion__', '114');
INSERT INTO ABAccount (ROWID, AccountIdentifier, DefaultSourceID) VALUES (1, '7A1C2E3F-4B5D-4E6F-8A9B-0C1D2E3F4A01', 1);
INSERT INTO ABStore (ROWID, Name, ExternalIdentifier, Type, AccountID, Enabled) VALUES (0, 'Local', NULL, 0, 0, 1);
INSERT INTO ABStore (ROWID, Name, ExternalIdentifier, Type, ExternalSyncTag, AccountID, Enabled)
    VALUES (1, 'iCloud', '/1234567/carddavhome/card/', 4, 'sync-tag-1', 1, 1);
-- Birthday is kept as text by the phone (seconds since 2001).
INSERT INTO ABPerson (ROWID, First, Last, FirstPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle,
    Nickname, Prefix, Suffix, CreationDate, ModificationDate, StoreID, GUID)
    VALUES (1, 'Ada', 'Lovelace', NULL, 'Analytical Engines', 'Research', 'Met at the conference', 0, '-3155760000',
    'Engineer', 'Ada', NULL, NULL, 586000000, 586100000, 0, '1F0C4A2E-1111-4A5B-8C9D-0E1F2A3B4C01');
INSERT INTO ABPerson (ROWID, First, Last, Organization, Kind, CreationDate, ModificationDate, StoreID, GUID)
    VALUES (2, 'Zhang', 'Wei', NULL, 0, 586200000, 586200000, 0, '1F0C4A2E-2222-4A5B-8C9D-0E1F2A3B4C02');
INSERT INTO ABPerson (ROWID, First, Last, Organization, Kind, CreationDate, ModificationDate, StoreID, GUID)
    VALUES (3, NULL, NULL, 'Sample Cloud Store', 1, 586300000, 586300000, 1, '1F0C4A2E-3333-4A5B-8C9D-0E1F2A3B4C03');
INSERT INTO ABGroup (ROWID, Name, StoreID, guid) VALUES (1, 'Friends', 0, '5B6C7D8E-0001-4F00-8000-000000000001');
INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (1, 0, 1);
INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (1, 0, 2);
INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (1, '_$!<Mobile>!$_');
INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (2, '_$!<Home>!$_');
INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (3, '_$!<Work>!$_');
INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (4, '_$!<Anniversary>!$_');
-- A label of the user's own.
INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (5, 'Lab');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (1, 'Street');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (2, 'City');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (3, 'State');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (4, 'ZIP');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (5, 'Country');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (6, 'CountryCode');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (7, 'username');
INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (8, 'service');
-- property: 3 phone, 4 e-mail, 5 address, 12 date, 13 IM, 22 URL (the values of PropertyKind).
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (1, 1, 3, 0, 1, '+8613800000001');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (2, 1, 4, 0, 3, 'ada@example.com');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (3, 1, 5, 0, 2, NULL);
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (4, 1, 12, 0, 4, '586000000');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (5, 1, 13, 0, 3, NULL);
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (6, 1, 22, 0, 2, 'https://example.com/ada');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (7, 2, 3, 0, 1, '+8613800000002');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (8, 3, 4, 0, 3, 'office@example.com');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (9, 1, 3, 1, 3, '+442079460000');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (10, 1, 3, 2, 5, '+442079460001');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (3, 1, '1 Engine Street');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (3, 2, 'London');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (3, 4, 'NW1 2DB');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (3, 5, 'United Kingdom');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (3, 6, 'gb');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (5, 7, 'ada.lovelace');
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (5, 8, 'Skype');
