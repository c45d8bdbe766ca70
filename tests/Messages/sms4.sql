-- Test data: an iOS 4 sms.db (the tables SMSDB4 reads: msg_group, group_member, message,
-- msg_pieces). One SMS conversation with +8613800000001: a received and a sent message (flags 2
-- received, 3 sent). Dates are seconds since 1970.
CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT, flags INTEGER, replace INTEGER, svc_center TEXT, group_id INTEGER, association_id INTEGER, height INTEGER, UIFlags INTEGER, version INTEGER, subject TEXT, country TEXT, headers BLOB, recipients BLOB, read INTEGER);
CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER);
CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT);
CREATE TABLE msg_pieces (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, message_id INTEGER, data BLOB, part_id INTEGER, preview_part INTEGER, content_type TEXT, height INTEGER, version INTEGER, flags INTEGER, content_id TEXT, content_loc TEXT, headers BLOB);
INSERT INTO msg_group VALUES (1, 0, 2, 0, 0);
INSERT INTO group_member VALUES (1, 1, '+8613800000001', 'cn');
INSERT INTO message (ROWID, address, date, text, flags, group_id, read, version) VALUES (1, '+8613800000001', 1300000000, 'Hello', 2, 1, 1, 0);
INSERT INTO message (ROWID, address, date, text, flags, group_id, read, version) VALUES (2, '+8613800000001', 1300000100, 'Hi', 3, 1, 1, 0);
