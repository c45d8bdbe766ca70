-- device path: /var/mobile/Library/Voicemail/voicemail.db
-- Stand-in for the iPhone (there is no device here): the sample voicemail list, with the columns
-- VoicemailDB and VoicemailDBForBackup read. date and trashed_date are seconds since 1970. The audio of
-- voicemail N is fs/var/mobile/Library/Voicemail/N.amr (an AMR header and 50 "no data" frames, '|').
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE voicemail (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, remote_uid INTEGER, date INTEGER,
    token TEXT, sender TEXT, callback_num TEXT, duration INTEGER, expiration INTEGER, trashed_date INTEGER,
    flags INTEGER);
INSERT INTO _SqliteDatabaseProperties VALUES ('_ClientVersion', '13');
INSERT INTO voicemail (remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags)
    VALUES (101, 1564900000, 'tok101', '+8613800000001', '+8613800000001', 21, 0, 0, 3);
INSERT INTO voicemail (remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags)
    VALUES (102, 1564990000, 'tok102', '+8613800000002', '+8613800000002', 9, 0, 0, 1);
