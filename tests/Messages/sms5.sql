-- Test data: an iOS 5 sms.db (the tables SMSDB5 reads: msg_group, group_member, message with its
-- madrid_* columns, msg_pieces, madrid_chat, madrid_attachment). One SMS conversation with
-- +8613800000001 (a received and a sent message) and an iMessage chat with friend@example.com.
-- SMS dates are seconds since 1970, iMessage dates seconds since 2001.
CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT, flags INTEGER, replace INTEGER, svc_center TEXT, group_id INTEGER, association_id INTEGER, height INTEGER, UIFlags INTEGER, version INTEGER, subject TEXT, country TEXT, headers BLOB, recipients BLOB, read INTEGER, madrid_attributedBody BLOB, madrid_handle TEXT, madrid_version INTEGER, madrid_guid TEXT, madrid_type INTEGER, madrid_roomname TEXT, madrid_service TEXT, madrid_account TEXT, madrid_account_guid TEXT, madrid_flags INTEGER, madrid_attachmentInfo BLOB, madrid_url TEXT, madrid_error INTEGER, is_madrid INTEGER, madrid_date_read INTEGER, madrid_date_delivered INTEGER);
CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER);
CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT);
CREATE TABLE msg_pieces (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, message_id INTEGER, data BLOB, part_id INTEGER, preview_part INTEGER, content_type TEXT, height INTEGER, version INTEGER, flags INTEGER, content_id TEXT, content_loc TEXT, headers BLOB);
CREATE TABLE madrid_chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, guid TEXT, room_name TEXT, account_login TEXT, participants BLOB);
CREATE TABLE madrid_attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, attachment_guid TEXT, created_date INTEGER, start_date INTEGER, filename TEXT, uti_type TEXT, mime_type TEXT, transfer_state INTEGER, is_incoming INTEGER, message_id INTEGER);
INSERT INTO msg_group VALUES (1, 0, 2, 0, 0);
INSERT INTO group_member VALUES (1, 1, '+8613800000001', 'cn');
INSERT INTO message (ROWID, address, date, text, flags, group_id, read, version, is_madrid) VALUES (1, '+8613800000001', 1300000000, 'Hello', 2, 1, 1, 0, 0);
INSERT INTO message (ROWID, address, date, text, flags, group_id, read, version, is_madrid) VALUES (2, '+8613800000001', 1300000100, 'Hi', 3, 1, 1, 0, 0);
INSERT INTO madrid_chat (ROWID, style, state, account_id, chat_identifier, service_name, guid, room_name, account_login) VALUES (1, 45, 3, 'A1B2C3D4-5E6F-4A0B-8C1D-000000000002', 'friend@example.com', 'Madrid', 'iMessage;-;friend@example.com', NULL, 'E:standin.user@example.com');
INSERT INTO message (ROWID, date, text, flags, group_id, read, version, is_madrid, madrid_handle, madrid_service, madrid_account, madrid_flags, madrid_guid) VALUES (3, 330000000, 'Over iMessage', 0, 0, 1, 0, 1, 'friend@example.com', 'Madrid', 'E:standin.user@example.com', 12289, '0B9E2C1A-0003-4C6D-9E8F-000000000003');
