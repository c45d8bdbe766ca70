-- device path: /var/mobile/Library/Safari/Bookmarks.db
-- Stand-in for the iPhone (there is no device here): Safari's bookmarks (the "bookmarks" table, a
-- tree under the root id 0; type 1 folder, 0 bookmark), with the columns
-- ZALRELIN.Device.Base.BookmarkDB reads and writes. last_modified is seconds since 2001-01-01 UTC.
CREATE TABLE bookmarks (id INTEGER PRIMARY KEY AUTOINCREMENT, special_id INTEGER DEFAULT 0, parent INTEGER,
    type INTEGER, title TEXT, url TEXT COLLATE NOCASE, num_children INTEGER DEFAULT 0, editable INTEGER DEFAULT 1,
    deletable INTEGER DEFAULT 1, hidden INTEGER DEFAULT 0, hidden_ancestor_count INTEGER DEFAULT 0,
    order_index INTEGER NOT NULL, external_uuid TEXT, read INTEGER DEFAULT NULL, last_modified REAL DEFAULT NULL,
    server_id TEXT, sync_key TEXT, sync_data BLOB, added INTEGER DEFAULT 1, deleted INTEGER DEFAULT 0,
    extra_attributes BLOB DEFAULT NULL, local_attributes BLOB DEFAULT NULL, fetched_icon INTEGER DEFAULT 0,
    icon BLOB DEFAULT NULL, dav_generation INTEGER DEFAULT 0, locally_added INTEGER DEFAULT 0,
    archive_status INTEGER DEFAULT 0, syncable INTEGER DEFAULT 1, web_filter_status INTEGER DEFAULT 0,
    modified_attributes UNSIGNED BIG INT DEFAULT 0);
CREATE TABLE bookmark_title_words (id INTEGER PRIMARY KEY AUTOINCREMENT, bookmark_id INTEGER NOT NULL REFERENCES bookmarks(id) ON DELETE CASCADE, word TEXT, word_index INTEGER);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid, syncable)
    VALUES (0, 0, NULL, 1, 'Root', NULL, 3, 0, 0, 0, 'Root', 0);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid, syncable)
    VALUES (1, 1, 0, 1, 'BookmarksBar', NULL, 1, 0, 0, 0, 'BookmarksBar', 1);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid, syncable)
    VALUES (2, 0, 0, 1, 'Reading', NULL, 1, 1, 1, 1, 'C1D2E3F4-0002-4A5B-8C6D-000000000002', 1);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid, syncable, last_modified)
    VALUES (3, 0, 0, 0, 'Example', 'https://example.com/', 0, 1, 1, 2, 'C1D2E3F4-0003-4A5B-8C6D-000000000003', 1, 586000000);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid, syncable, last_modified)
    VALUES (4, 0, 1, 0, 'Apple', 'https://www.apple.com/', 0, 1, 1, 0, 'C1D2E3F4-0004-4A5B-8C6D-000000000004', 1, 586000000);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid, syncable, last_modified)
    VALUES (5, 0, 2, 0, 'SQLite', 'https://www.sqlite.org/', 0, 1, 1, 0, 'C1D2E3F4-0005-4A5B-8C6D-000000000005', 1, 586000000);
