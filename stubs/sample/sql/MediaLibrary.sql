-- device path: /var/mobile/Media/iTunes_Control/iTunes/MediaLibrary.sqlitedb
-- Stand-in for the iPhone (there is no device here): the device's media library (iOS 8.4+ layout), with
-- the tables and columns Medias/MediaDB5.cs reads (the 8.4 track query, albums, artists, playlists and
-- their items, the highest artwork token) and the stand-in's media sync (services/atc_media.py) writes.
-- Dates are seconds since 1970. A track's file is base_location.path + '/' + item_extra.location under
-- fs/var/mobile/Media (drawn by sample/media.py); a track whose base_location_id is 200 or less (1008, a
-- cloud track not on the phone) is left out of the list. media_type: 8 music, 2 audiobook, 2048 movie,
-- 1024 music video, 8192 home video.
CREATE TABLE base_location (base_location_id INTEGER PRIMARY KEY, path TEXT NOT NULL DEFAULT '');
CREATE TABLE item (item_pid INTEGER PRIMARY KEY, media_type INTEGER NOT NULL DEFAULT 0,
    title_order INTEGER NOT NULL DEFAULT 0, disc_number INTEGER NOT NULL DEFAULT 0,
    track_number INTEGER NOT NULL DEFAULT 0, album_pid INTEGER NOT NULL DEFAULT 0,
    item_artist_pid INTEGER NOT NULL DEFAULT 0, genre_id INTEGER NOT NULL DEFAULT 0,
    composer_pid INTEGER NOT NULL DEFAULT 0, base_location_id INTEGER NOT NULL DEFAULT 0,
    date_added INTEGER NOT NULL DEFAULT 0);
CREATE TABLE item_extra (item_pid INTEGER PRIMARY KEY, title TEXT NOT NULL DEFAULT '',
    location TEXT NOT NULL DEFAULT '', total_time_ms INTEGER NOT NULL DEFAULT 0,
    date_modified INTEGER NOT NULL DEFAULT 0, file_size INTEGER NOT NULL DEFAULT 0, grouping TEXT,
    disc_count INTEGER NOT NULL DEFAULT 0, track_count INTEGER NOT NULL DEFAULT 0,
    media_kind INTEGER NOT NULL DEFAULT 0, year INTEGER NOT NULL DEFAULT 0, comment TEXT,
    description TEXT, bpm INTEGER NOT NULL DEFAULT 0, category_id INTEGER NOT NULL DEFAULT 0,
    copyright TEXT, sort_title TEXT);
CREATE TABLE item_stats (item_pid INTEGER PRIMARY KEY, date_played INTEGER NOT NULL DEFAULT 0,
    date_skipped INTEGER NOT NULL DEFAULT 0, play_count_user INTEGER NOT NULL DEFAULT 0,
    play_count_recent INTEGER NOT NULL DEFAULT 0, skip_count_user INTEGER NOT NULL DEFAULT 0,
    skip_count_recent INTEGER NOT NULL DEFAULT 0, user_rating INTEGER NOT NULL DEFAULT 0);
CREATE TABLE item_store (item_pid INTEGER PRIMARY KEY, date_released INTEGER NOT NULL DEFAULT 0,
    date_purchased INTEGER NOT NULL DEFAULT 0, feed_url TEXT, store_kind INTEGER NOT NULL DEFAULT 0,
    sync_id INTEGER NOT NULL DEFAULT 0, account_id INTEGER NOT NULL DEFAULT 0,
    purchase_history_id INTEGER NOT NULL DEFAULT 0);
CREATE TABLE item_video (item_pid INTEGER PRIMARY KEY, season_number INTEGER NOT NULL DEFAULT 0,
    episode_id TEXT);
CREATE TABLE item_playback (item_pid INTEGER PRIMARY KEY, sample_rate INTEGER NOT NULL DEFAULT 0,
    bit_rate INTEGER NOT NULL DEFAULT 0, relative_volume INTEGER NOT NULL DEFAULT 0);
CREATE TABLE item_artist (item_artist_pid INTEGER PRIMARY KEY, item_artist TEXT NOT NULL DEFAULT '',
    series_name TEXT);
CREATE TABLE album_artist (album_artist_pid INTEGER PRIMARY KEY, album_artist TEXT NOT NULL DEFAULT '');
CREATE TABLE album (album_pid INTEGER PRIMARY KEY, album TEXT NOT NULL DEFAULT '',
    album_artist_pid INTEGER NOT NULL DEFAULT 0, user_rating INTEGER NOT NULL DEFAULT 0, feed_url TEXT);
CREATE TABLE genre (genre_id INTEGER PRIMARY KEY, genre TEXT NOT NULL DEFAULT '');
CREATE TABLE composer (composer_pid INTEGER PRIMARY KEY, composer TEXT NOT NULL DEFAULT '');
CREATE TABLE category (category_id INTEGER PRIMARY KEY, category TEXT NOT NULL DEFAULT '');
CREATE TABLE artwork (artwork_token TEXT PRIMARY KEY, relative_path TEXT NOT NULL DEFAULT '',
    artwork_type INTEGER NOT NULL DEFAULT 0);
CREATE TABLE artwork_token (artwork_token TEXT NOT NULL DEFAULT '', entity_pid INTEGER NOT NULL DEFAULT 0,
    entity_type INTEGER NOT NULL DEFAULT 0, artwork_type INTEGER NOT NULL DEFAULT 0);
CREATE TABLE container (container_pid INTEGER PRIMARY KEY, parent_pid INTEGER NOT NULL DEFAULT 0,
    date_created INTEGER NOT NULL DEFAULT 0, date_modified INTEGER NOT NULL DEFAULT 0, description TEXT,
    name TEXT NOT NULL DEFAULT '', name_order INTEGER NOT NULL DEFAULT 0,
    smart_is_folder INTEGER NOT NULL DEFAULT 0, smart_is_dynamic INTEGER NOT NULL DEFAULT 0,
    smart_is_genius INTEGER NOT NULL DEFAULT 0, is_hidden INTEGER NOT NULL DEFAULT 0,
    has_been_shuffled INTEGER NOT NULL DEFAULT 0, is_reversed INTEGER NOT NULL DEFAULT 0,
    play_order INTEGER NOT NULL DEFAULT 0, shuffle_items INTEGER NOT NULL DEFAULT 0, smart_criteria BLOB,
    album_field_order INTEGER NOT NULL DEFAULT 0, distinguished_kind INTEGER NOT NULL DEFAULT 0,
    store_cloud_id INTEGER NOT NULL DEFAULT 0);
CREATE TABLE container_item (container_item_pid INTEGER PRIMARY KEY, container_pid INTEGER NOT NULL DEFAULT 0,
    item_pid INTEGER NOT NULL DEFAULT 0, position INTEGER NOT NULL DEFAULT 0);

INSERT INTO base_location VALUES (3840, 'iTunes_Control/Music/F00');
INSERT INTO base_location VALUES (3841, 'iTunes_Control/Music/F01');
INSERT INTO item_artist VALUES (501, 'The Sample Band', NULL), (502, 'Solo Artist', NULL),
    (503, 'A Reader', NULL);
INSERT INTO album_artist VALUES (701, 'The Sample Band'), (702, 'Solo Artist'), (703, 'A Reader');
INSERT INTO album VALUES (601, 'First Light', 701, 0, NULL), (602, 'Roads', 702, 0, NULL),
    (603, 'The Book', 703, 0, NULL);
INSERT INTO genre VALUES (801, 'Pop'), (802, 'Rock'), (803, 'Audiobooks');
INSERT INTO composer VALUES (901, 'J. Writer');

-- item_pid, media_type, title_order, disc, track, album, artist, genre, composer, base location, added
INSERT INTO item VALUES (1001, 8, 1, 1, 1, 601, 501, 801, 901, 3840, 1560000000);
INSERT INTO item VALUES (1002, 8, 2, 1, 2, 601, 501, 801, 901, 3840, 1560000100);
INSERT INTO item VALUES (1003, 8, 3, 1, 1, 602, 502, 802, 0, 3840, 1560000200);
INSERT INTO item VALUES (1004, 2, 4, 0, 1, 603, 503, 803, 0, 3840, 1560000300);
INSERT INTO item VALUES (1005, 2048, 5, 0, 0, 0, 0, 0, 0, 3841, 1560000400);
INSERT INTO item VALUES (1006, 8192, 6, 0, 0, 0, 0, 0, 0, 3841, 1560000500);
INSERT INTO item VALUES (1007, 1024, 7, 0, 1, 602, 502, 802, 0, 3841, 1560000600);
INSERT INTO item VALUES (1008, 8, 8, 1, 3, 601, 501, 801, 0, 0, 1560000700);
-- item_pid, title, location, total_time_ms, date_modified, file_size, grouping, disc_count,
-- track_count, media_kind, year, comment, description, bpm, category, copyright, sort_title
INSERT INTO item_extra VALUES (1001, 'Morning Light', 'AAAA.wav', 1000, 1560000000, 8044, NULL, 1, 3, 1,
    2018, 'sample', NULL, 0, 0, NULL, 'Morning Light');
INSERT INTO item_extra VALUES (1002, 'Evening Rain', 'AAAB.wav', 1000, 1560000100, 8044, NULL, 1, 3, 1,
    2018, NULL, NULL, 0, 0, NULL, 'Evening Rain');
INSERT INTO item_extra VALUES (1003, 'Night Drive', 'AAAC.wav', 1000, 1560000200, 8044, NULL, 1, 1, 1,
    2019, NULL, NULL, 0, 0, NULL, 'Night Drive');
INSERT INTO item_extra VALUES (1004, 'Chapter One', 'AAAD.m4b', 1000, 1560000300, 60, NULL, 0, 1, 8,
    2017, NULL, NULL, 0, 0, NULL, 'Chapter One');
INSERT INTO item_extra VALUES (1005, 'Sample Movie', 'BBBA.m4v', 90000, 1560000400, 60, NULL, 0, 0, 2,
    2016, NULL, 'a short film', 0, 0, NULL, 'Sample Movie');
INSERT INTO item_extra VALUES (1006, 'Birthday', 'BBBB.mov', 30000, 1560000500, 60, NULL, 0, 0, 1024,
    2019, NULL, NULL, 0, 0, NULL, 'Birthday');
INSERT INTO item_extra VALUES (1007, 'Live Clip', 'BBBC.mp4', 45000, 1560000600, 60, NULL, 0, 1, 32,
    2019, NULL, NULL, 0, 0, NULL, 'Live Clip');
INSERT INTO item_extra VALUES (1008, 'Cloud Song', '', 200000, 1560000700, 0, NULL, 1, 3, 1, 2018, NULL,
    NULL, 0, 0, NULL, 'Cloud Song');
INSERT INTO item_store (item_pid, sync_id) VALUES (1001, 1001), (1002, 1002), (1003, 1003), (1004, 1004),
    (1005, 1005), (1006, 1006), (1007, 1007);
INSERT INTO item_store (item_pid, sync_id, purchase_history_id) VALUES (1008, 0, 77);
INSERT INTO item_stats (item_pid, play_count_user, user_rating) VALUES (1001, 3, 80), (1002, 0, 0),
    (1003, 1, 60), (1004, 0, 0), (1005, 2, 0), (1006, 0, 0), (1007, 0, 0), (1008, 0, 0);
INSERT INTO item_playback VALUES (1001, 8000, 128, 0), (1002, 8000, 128, 0), (1003, 8000, 128, 0);
INSERT INTO item_video (item_pid) VALUES (1005), (1006), (1007);
INSERT INTO artwork VALUES ('300', 'ab/300.jpeg', 1);
INSERT INTO artwork_token VALUES ('300', 601, 4, 1), ('300', 1001, 0, 1), ('300', 1002, 0, 1);

-- Playlists: Favourites (Morning Light, Night Drive) and Road Trip (Night Drive, Evening Rain, Live Clip).
INSERT INTO container (container_pid, date_created, date_modified, name, name_order)
    VALUES (2001, 1560001000, 1560001000, 'Favourites', 1), (2002, 1560002000, 1560002000, 'Road Trip', 2);
INSERT INTO container_item (container_pid, item_pid, position) VALUES (2001, 1001, 0), (2001, 1003, 1),
    (2002, 1003, 0), (2002, 1002, 1), (2002, 1007, 2);
