-- device path: /var/mobile/Media/Recordings/CloudRecordings.db
-- Stand-in for the iPhone (there is no device here): the Voice Memos app's store from iOS 12 (Core Data),
-- with the table and columns Base/IOSRecordingDB.cs reads and writes (Medias/RecordingDB.cs, RecordingDevice.cs).
-- ZDATE is seconds since 2001; ZPATH names the memo's audio (drawn by sample/media.py). From iOS 15 the
-- phone keeps this folder at /var/mobile/Library/Recordings (MediaDomain Library/Recordings in a backup).
CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);
CREATE TABLE ZCLOUDRECORDING (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZFLAGS INTEGER,
    ZFOLDER INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZLOCALDURATION FLOAT, ZCUSTOMLABEL VARCHAR,
    ZCUSTOMLABELFORSORTING VARCHAR, ZENCRYPTEDTITLE VARCHAR, ZPATH VARCHAR, ZUNIQUEID VARCHAR,
    ZIPODPERSISTENTID INTEGER);
INSERT INTO Z_PRIMARYKEY VALUES (1, 'CloudRecording', 0, 2);
INSERT INTO ZCLOUDRECORDING VALUES (1, 1, 1, 0, NULL, 581162000, 12.5, 12.5, 'Lecture notes',
    'Lecture notes', 'Lecture notes', '/var/mobile/Media/Recordings/20190601 101010.m4a',
    '6F0A1B2C-0001-4D3E-8F4A-5B6C7D8E9F01', 0);
INSERT INTO ZCLOUDRECORDING VALUES (2, 1, 1, 0, NULL, 581245200, 3.0, 3.0, NULL, NULL, NULL,
    '/var/mobile/Media/Recordings/20190602 090000.m4a', '6F0A1B2C-0002-4D3E-8F4A-5B6C7D8E9F02', 0);
