-- device path: /var/mobile/Applications/com.apple.mobilesafari/Library/Safari/History.db
-- Stand-in for the iPhone (there is no device here): Safari's history (iOS 8+), with the tables and
-- columns ZALRELIN.Device.Base.BrowserHistoryDB reads and writes: one history_items row a page and
-- its visits in history_visits (visit_time in seconds since 2001-01-01 UTC). The path is Safari's data
-- container in apps.plist (AppDomain-com.apple.mobilesafari in a backup), the folder
-- SaveBrowserHistoryTask uploads to ("/../Applications/com.apple.mobilesafari/...").
CREATE TABLE history_items (id INTEGER PRIMARY KEY AUTOINCREMENT, url TEXT NOT NULL UNIQUE, domain_expansion TEXT NULL,
    visit_count INTEGER NOT NULL, daily_visit_counts BLOB NOT NULL, weekly_visit_counts BLOB NULL,
    autocomplete_triggers BLOB NULL, should_recompute_derived_visit_counts INTEGER NOT NULL,
    visit_count_score INTEGER NOT NULL, status_code INTEGER NOT NULL DEFAULT 0);
CREATE TABLE history_visits (id INTEGER PRIMARY KEY AUTOINCREMENT, history_item INTEGER NOT NULL REFERENCES history_items(id) ON DELETE CASCADE,
    visit_time REAL NOT NULL, title TEXT NULL, load_successful BOOLEAN NOT NULL DEFAULT 1, http_non_get BOOLEAN NOT NULL DEFAULT 0,
    synthesized BOOLEAN NOT NULL DEFAULT 0, redirect_source INTEGER NULL UNIQUE REFERENCES history_visits(id) ON DELETE CASCADE,
    redirect_destination INTEGER NULL UNIQUE REFERENCES history_visits(id) ON DELETE CASCADE, origin INTEGER NOT NULL DEFAULT 0,
    generation INTEGER NOT NULL DEFAULT 0, attributes INTEGER NOT NULL DEFAULT 0, score INTEGER NOT NULL DEFAULT 0);
CREATE TABLE history_tombstones (id INTEGER PRIMARY KEY AUTOINCREMENT, start_time REAL NOT NULL, end_time REAL NOT NULL,
    url TEXT, generation INTEGER NOT NULL DEFAULT 0);
CREATE TABLE metadata (key TEXT NOT NULL UNIQUE, value);
INSERT INTO metadata VALUES ('version', 10);
INSERT INTO history_items (id, url, domain_expansion, visit_count, daily_visit_counts, should_recompute_derived_visit_counts, visit_count_score)
    VALUES (1, 'https://example.com/', 'example', 2, X'', 0, 200);
INSERT INTO history_items (id, url, domain_expansion, visit_count, daily_visit_counts, should_recompute_derived_visit_counts, visit_count_score)
    VALUES (2, 'https://www.sqlite.org/docs.html', 'sqlite', 1, X'', 0, 100);
INSERT INTO history_visits (id, history_item, visit_time, title) VALUES (1, 1, 586000000.5, 'Example Domain');
INSERT INTO history_visits (id, history_item, visit_time, title, redirect_source) VALUES (2, 1, 586100000.25, 'Example Domain', NULL);
INSERT INTO history_visits (id, history_item, visit_time, title) VALUES (3, 2, 586050000.0, 'SQLite Documentation');
