-- device path: /var/mobile/Library/SMS/sms.db
-- Stand-in for the iPhone (there is no device here): the sample messages database. The device's
-- ProductVersion is 12.4.1, so SMSUtils.GetSMSDB opens it with SMSDB6 and the iOS 8+ queries
-- (message.item_type = 0). The tables are SMSDB6's own version 7 schema with the columns iOS 8-12
-- added (those SMSDB6 writes among them) and deleted_messages (cleared from version 9 on). Dates
-- are seconds since 2001-01-01 UTC, as SMSDB6 reads and writes them. The triggers call
-- delete_attachment_path / before_delete_attachment_path, which SMSDB6 registers.
-- Chat 1: a single SMS chat with two messages, and chat 3 an iMessage chat with the same number
-- (one message between them), which GetThreads merges into chat 1's thread; chat 2: an iMessage
-- chat whose message 3 is a text part and a picture (U+FFFC; the file, drawn from png.txt, is under
-- Library/SMS/Attachments/); message 4 is a non-message item (item_type 1). Chat 4: a group SMS
-- chat (style 43) whose members include the device's own number (lockdown PhoneNumber).
CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0, ck_sync_state INTEGER DEFAULT 0, ck_server_change_token_blob BLOB, ck_record_id TEXT, original_guid TEXT UNIQUE, sr_ck_sync_state INTEGER DEFAULT 0, sr_ck_server_change_token_blob BLOB, sr_ck_record_id TEXT, is_commsafety_sensitive INTEGER DEFAULT 0);
CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(old.filename); END;
CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER DEFAULT 0, successful_query INTEGER, engram_id TEXT, server_change_token TEXT, ck_sync_state INTEGER DEFAULT 0, original_group_id TEXT, last_read_message_timestamp INTEGER DEFAULT 0, sr_server_change_token TEXT, sr_ck_sync_state INTEGER DEFAULT 0, cloudkit_record_id TEXT, sr_cloudkit_record_id TEXT, last_addressed_sim_id TEXT, is_blackholed INTEGER DEFAULT 0);
CREATE INDEX chat_idx_identifier ON chat(chat_identifier);
CREATE INDEX chat_idx_room_name ON chat(room_name);
CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );
CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));
CREATE TRIGGER clean_orphaned_handles AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;
CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid TEXT, associated_message_type INTEGER DEFAULT 0, balloon_bundle_id TEXT, payload_data BLOB, expressive_send_style_id TEXT, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER, message_summary_info BLOB, ck_sync_state INTEGER DEFAULT 0, ck_record_id TEXT, ck_record_change_tag TEXT, destination_caller_id TEXT, sr_ck_sync_state INTEGER DEFAULT 0, sr_ck_record_id TEXT, sr_ck_record_change_tag TEXT, is_corrupt INTEGER DEFAULT 0, reply_to_guid TEXT, sort_id INTEGER, is_spam INTEGER DEFAULT 0);
CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;
CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);
CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);
CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);
CREATE INDEX message_idx_handle ON message(handle_id, date);
CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));
CREATE TRIGGER clean_orphaned_messages AFTER DELETE ON chat_message_join BEGIN     DELETE FROM message     WHERE (         SELECT 1 FROM chat_message_join         WHERE message_id = message.rowid         LIMIT 1     ) IS NULL; END;
CREATE TRIGGER update_message_roomname_cache_insert AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = new.message_id       )       WHERE         message.ROWID = new.message_id; END;
CREATE TRIGGER update_message_roomname_cache_delete AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = old.message_id       )       WHERE         message.ROWID = old.message_id; END;
CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);
CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));
CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;
CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;
CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('counter_in_all', '5');
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('counter_out_all', '2');
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('counter_in_lifetime', '5');
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('counter_out_lifetime', '2');
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('counter_last_reset', '0');
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('_ClientVersion', '12008');
INSERT INTO handle (ROWID, id, country, service, uncanonicalized_id) VALUES (1, '+8613800000001', 'cn', 'SMS', '13800000001');
INSERT INTO handle (ROWID, id, country, service, uncanonicalized_id) VALUES (2, 'friend@example.com', 'cn', 'iMessage', NULL);
INSERT INTO handle (ROWID, id, country, service, uncanonicalized_id) VALUES (3, '+8613800000002', 'cn', 'SMS', '13800000002');
INSERT INTO handle (ROWID, id, country, service, uncanonicalized_id) VALUES (4, '+8613800000001', 'cn', 'iMessage', NULL);
INSERT INTO handle (ROWID, id, country, service, uncanonicalized_id) VALUES (5, '+8613800000000', 'cn', 'SMS', '13800000000');
INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name, room_name, account_login, is_archived, display_name, group_id)
    VALUES (1, 'SMS;-;+8613800000001', 45, 3, 'A1B2C3D4-5E6F-4A0B-8C1D-000000000001', '+8613800000001', 'SMS', NULL, 'P:+8613800000000', 0, '', '11111111-2222-4333-8444-000000000001');
INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name, room_name, account_login, is_archived, display_name, group_id)
    VALUES (2, 'iMessage;-;friend@example.com', 45, 3, 'A1B2C3D4-5E6F-4A0B-8C1D-000000000002', 'friend@example.com', 'iMessage', NULL, 'E:standin.user@example.com', 0, '', '11111111-2222-4333-8444-000000000002');
INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name, room_name, account_login, is_archived, display_name, group_id)
    VALUES (3, 'iMessage;-;+8613800000001', 45, 3, 'A1B2C3D4-5E6F-4A0B-8C1D-000000000002', '+8613800000001', 'iMessage', NULL, 'E:standin.user@example.com', 0, '', '11111111-2222-4333-8444-000000000003');
INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name, room_name, account_login, is_archived, display_name, group_id)
    VALUES (4, 'SMS;+;chat100000000000000001', 43, 3, 'A1B2C3D4-5E6F-4A0B-8C1D-000000000001', 'chat100000000000000001', 'SMS', 'chat100000000000000001', 'P:+8613800000000', 0, 'Family', '11111111-2222-4333-8444-000000000004');
INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (1, 1);
INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (2, 2);
INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (3, 4);
INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (4, 1);
INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (4, 3);
INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (4, 5);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type)
    VALUES (1, '0B9E2C1A-0001-4C6D-9E8F-000000000001', 'Hello from the stand-in phone', 1, 'SMS', 'P:+8613800000000', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000001', 586000000, 586000100, 0, 1, 1, 0, 1, 0, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type)
    VALUES (2, '0B9E2C1A-0002-4C6D-9E8F-000000000002', 'Got it, thanks', 1, 'SMS', 'P:+8613800000000', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000001', 586000200, 0, 586000210, 1, 1, 1, 1, 1, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type)
    VALUES (3, '0B9E2C1A-0003-4C6D-9E8F-000000000003', 'Look: ' || CAST(X'EFBFBC' AS TEXT), 2, 'iMessage', 'E:standin.user@example.com', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000002', 586100000, 0, 0, 1, 1, 0, 0, 0, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type, group_action_type)
    VALUES (4, '0B9E2C1A-0004-4C6D-9E8F-000000000004', NULL, 2, 'iMessage', 'E:standin.user@example.com', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000002', 586100100, 0, 0, 1, 1, 0, 1, 0, 1, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type)
    VALUES (5, '0B9E2C1A-0005-4C6D-9E8F-000000000005', 'Sent over iMessage', 4, 'iMessage', 'E:standin.user@example.com', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000002', 586000100, 586000150, 0, 1, 1, 0, 1, 0, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type)
    VALUES (6, '0B9E2C1A-0006-4C6D-9E8F-000000000006', 'Dinner at seven', 3, 'SMS', 'P:+8613800000000', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000001', 586200000, 0, 0, 1, 1, 0, 0, 0, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, item_type)
    VALUES (7, '0B9E2C1A-0007-4C6D-9E8F-000000000007', 'OK', 0, 'SMS', 'P:+8613800000000', 'A1B2C3D4-5E6F-4A0B-8C1D-000000000001', 586200100, 0, 586200110, 1, 1, 1, 1, 1, 0);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (1, 1);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (1, 2);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (2, 3);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (2, 4);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (3, 5);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (4, 6);
INSERT INTO chat_message_join (chat_id, message_id) VALUES (4, 7);
INSERT INTO attachment (ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, transfer_name, total_bytes)
    VALUES (1, 'at_0_0B9E2C1A-0003-4C6D-9E8F-000000000003', 586100000, 586100000, '~/Library/SMS/Attachments/3a/10/at_0_0B9E2C1A/IMG_0001.PNG', 'public.png', 'image/png', 5, 0, 'IMG_0001.PNG', 70);
INSERT INTO message_attachment_join (message_id, attachment_id) VALUES (3, 1);
