-- device path: /var/mobile/Containers/Shared/AppGroup/4D5E6F7A-0003-4A5B-8C6D-7E8F9A0B1C03/Library/Application Support/PrivateStore/P_u0f1e2d3c4b5a69788796a5b4c3d2e1f0/Messages/Line.sqlite
-- Stand-in for the iPhone (there is no device here): LINE's message store (Core Data) of the account
-- u0f1e2d3c4b5a69788796a5b4c3d2e1f0 (group.com.linecorp.line.plist) in the app group group.com.linecorp.line of jp.naver.line
-- (AppDomainGroup-group.com.linecorp.line in a backup), as Line/LineDB reads and writes it: chats (ZMID
-- the partner, or the group "c..."), messages (ZSENDER a ZUSER row, NULL for the account; ZTIMESTAMP in
-- milliseconds since 1970; ZCONTENTTYPE 0 text, 1 picture; ZID the server id that names the media file
-- under "Message Attachments/<chat mid>/" beside Messages/, with its ".thumb").
CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);
CREATE TABLE ZUSER (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZMID VARCHAR, ZNAME VARCHAR);
CREATE TABLE ZCHAT (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTYPE INTEGER, ZUNREAD INTEGER,
    ZLASTUPDATED TIMESTAMP, ZMID VARCHAR);
CREATE TABLE ZMESSAGE (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHAT INTEGER, ZSENDER INTEGER,
    ZCONTENTTYPE INTEGER, ZTIMESTAMP INTEGER, ZID VARCHAR, ZTEXT VARCHAR);
INSERT INTO Z_PRIMARYKEY VALUES (1, 'Chat', 0, 2);
INSERT INTO Z_PRIMARYKEY VALUES (2, 'Message', 0, 4);
INSERT INTO Z_PRIMARYKEY VALUES (3, 'User', 0, 2);
INSERT INTO ZUSER VALUES (1, 3, 1, 'u1a2b3c4d5e6f708192a3b4c5d6e7f801', 'Ada');
INSERT INTO ZUSER VALUES (2, 3, 1, 'u2b3c4d5e6f708192a3b4c5d6e7f80912', 'Bob');
INSERT INTO ZCHAT VALUES (1, 1, 1, 0, 0, 568000100, 'u1a2b3c4d5e6f708192a3b4c5d6e7f801');
INSERT INTO ZCHAT VALUES (2, 1, 1, 2, 1, 568100100, 'c9a8b7c6d5e4f30211a2b3c4d5e6f7a01');
INSERT INTO ZMESSAGE VALUES (1, 2, 1, 1, 1, 0, 1546300800000, '9000000000001', 'Hello from LINE');
INSERT INTO ZMESSAGE VALUES (2, 2, 1, 1, NULL, 1, 1546300900000, '9000000000002', NULL);
INSERT INTO ZMESSAGE VALUES (3, 2, 1, 2, 2, 0, 1546400000000, '9000000000003', 'Group hello');
INSERT INTO ZMESSAGE VALUES (4, 2, 1, 2, 1, 0, 1546400100000, '9000000000004', 'Hi team');
