"""Stand-in for the iPhone (there is no device here): the media sync of com.apple.atc (data class "Media"),
as the device's side of Medias/MediaSyncTask.cs. com.apple.atc.py hands it a "RequestingSync" whose
Dataclasses name "Media":

  RequestingSync           -> ReadyForSync (the Media anchor) and SyncAllowed
  FinishedSyncingMetadata  -> reads Media/iTunes_Control/Sync/Media/Sync_<anchor, 8 digits>.plist (the host
                              wrote it over AFC: "operations", "revision", "timestamp"); asks in one
                              AssetManifest for the file of every insert_track (AssetID = its pid)
  FileComplete / FileError -> the file was put at Media/Airlock/<Media|Ringtone|VoiceMemo>/<AssetID> (else at
                              its AssetPath) / could not be sent
  then it applies the operations and answers SyncFinished (SyncFailed when the plist can't be read;
  nothing is applied when the host sends SyncFailed). The plist is left in place (the host takes the
  next free revision).
Operations, on iTunes_Control/iTunes/MediaLibrary.sqlitedb (sql/MediaLibrary.sql) unless said otherwise:
  insert_track   {pid, item, location}: a track with item_pid = sync_id = pid whose file is moved to the
                 AssetPath; item's is_song / is_movie / is_music_video / is_home_video / is_tv_show /
                 is_audio_book / is_podcast / is_itunes_u give media_type (none: 8, music); artist, album,
                 album_artist, genre, composer are found by name or added. A track without its file is
                 not added. is_ringtone: the file goes to iTunes_Control/Ringtones/<name of the AssetPath>
                 and an entry to iTunes_Control/iTunes/Ringtones.plist (PID = pid, Name = title, Total
                 Time); is_voice_memo: the file goes to Recordings/ and a row to the voice memo store
                 (Recordings/CloudRecordings.db, Recordings.db before iOS 12) with ZIPODPERSISTENTID = pid.
  update_track   {pid, item}: title, year and the names of the item (an empty name unlinks it).
  delete_track   {pid}: the track (rows, file, playlist entries); else the ringtone with that PID
                 (entry and file); else the voice memo with that Z_PK or ZIPODPERSISTENTID (row and file).
  insert_/update_container {pid, item {name}, items}: the playlist and its tracks in order.
  delete_container {pid}; delete_album / delete_item_artist / delete_genre {pid}: the row (tracks
                 that named it keep their other data); insert_/update_<album|item_artist|genre> {pid,
                 item {name}}: the name.
PowerAssertion, StatusMessage, FileProgress, Ping and Pong are taken silently.
"""
import os
import plistlib
import shutil
import sqlite3

import standin

DATACLASS = "Media"
LIBRARY = "iTunes_Control/iTunes/MediaLibrary.sqlitedb"
RINGTONES = "iTunes_Control/iTunes/Ringtones.plist"
SYNC_PLIST = "iTunes_Control/Sync/Media/Sync_%08d.plist"
MEDIA_TYPES = [("is_song", 8), ("is_audio_book", 2), ("is_podcast", 4), ("is_itunes_u", 0x20), ("is_movie", 2048),
               ("is_music_video", 1024), ("is_tv_show", 512), ("is_home_video", 8192)]
VIDEO_TYPES = {2048, 1024, 512, 8192}
SECONDS_1970_TO_2001 = 978307200


def wants(message):
    params = message.get("params") or message.get("Params") or {}
    return DATACLASS in (params.get("Dataclasses") or [])


def send(ch, session, command, params):
    ch.send_plist({"Command": command, "Params": params, "Session": session})


def sync(ch, request):
    session = request.get("Session", 0)
    media = ch.fs("var/mobile/Media")
    send(ch, session, "ReadyForSync", {"DataclassAnchors": {DATACLASS: 0}})
    send(ch, session, "SyncAllowed", {})
    operations, wanted, received = None, None, {}
    while True:
        message = ch.recv_plist()
        command = message.get("Command") if isinstance(message, dict) else None
        params = (message.get("params") or message.get("Params") or {}) if isinstance(message, dict) else {}
        if command == "FinishedSyncingMetadata":
            anchor = (params.get("DataclassAnchors") or {}).get(DATACLASS)
            operations = read_operations(media, anchor)
            if operations is None:
                send(ch, session, "SyncFailed", {"Dataclass": DATACLASS, "ErrorCode": -1})
                return
            wanted = [str(op.get("pid")) for op in operations if op.get("operation") == "insert_track"]
            if wanted:
                send(ch, session, "AssetManifest", {"AssetManifest": {DATACLASS: [
                    {"AssetID": pid, "AssetType": "Media", "IsDownload": False} for pid in wanted]}})
        elif command == "FileComplete":
            received[str(params.get("AssetID"))] = params.get("AssetPath", "")
        elif command == "FileError":
            received[str(params.get("AssetID"))] = None
        elif command == "SyncFailed":
            return
        elif command not in ("PowerAssertion", "StatusMessage", "FileProgress", "Ping", "Pong"):
            standin.log(ch.name, "media sync: command not served by the stand-in: %r" % (command,))
        if wanted is not None and all(pid in received for pid in wanted):
            apply(ch, media, operations, received)
            send(ch, session, "SyncFinished", {"Dataclass": DATACLASS})
            return


def read_operations(media, anchor):
    try:
        with open(os.path.join(media, SYNC_PLIST % int(anchor)), "rb") as f:
            plist = plistlib.load(f)
        return [op for op in plist.get("operations", []) if isinstance(op, dict)]
    except (OSError, TypeError, ValueError, AttributeError, plistlib.InvalidFileException):
        return None


def uploaded(media, pid, asset_path):
    """The host path of the file the host sent for the asset."""
    for folder in ("Media", "Ringtone", "VoiceMemo"):
        path = os.path.join(media, "Airlock", folder, pid)
        if os.path.isfile(path):
            return path
    path = os.path.join(media, (asset_path or "").lstrip("/"))
    return path if asset_path and os.path.isfile(path) else None


def move(source, target):
    os.makedirs(os.path.dirname(target), exist_ok=True)
    if os.path.abspath(source) != os.path.abspath(target):
        shutil.move(source, target)


def apply(ch, media, operations, received):
    db = sqlite3.connect(os.path.join(media, LIBRARY))
    try:
        for op in operations:
            kind = op.get("operation", "")
            pid = op.get("pid")
            item = op.get("item") or {}
            if kind == "insert_track":
                source = uploaded(media, str(pid), received.get(str(pid)))
                if source is None:
                    continue
                if item.get("is_ringtone"):
                    add_ringtone(media, pid, item, source, received[str(pid)])
                elif item.get("is_voice_memo"):
                    add_memo(ch, media, pid, item, source, received[str(pid)])
                else:
                    add_track(db, media, pid, item, source, received[str(pid)])
            elif kind == "update_track":
                update_track(db, pid, item)
            elif kind == "delete_track":
                if not delete_track(db, media, pid) and not delete_ringtone(media, pid):
                    delete_memo(ch, media, pid)
            elif kind in ("insert_container", "update_container"):
                save_container(db, pid, item, op.get("items") or [])
            elif kind == "delete_container":
                db.execute("DELETE FROM container WHERE container_pid = ?", (pid,))
                db.execute("DELETE FROM container_item WHERE container_pid = ?", (pid,))
            elif kind.startswith(("delete_", "insert_", "update_")):
                table = kind.split("_", 1)[1]
                if table in ("album", "item_artist", "genre"):
                    key = {"album": "album_pid", "item_artist": "item_artist_pid", "genre": "genre_id"}[table]
                    if kind.startswith("delete_"):
                        db.execute("DELETE FROM %s WHERE %s = ?" % (table, key), (pid,))
                    else:
                        db.execute("INSERT OR REPLACE INTO %s (%s, %s) VALUES (?, ?)" % (table, key, table),
                                   (pid, item.get("name", "")))
            else:
                standin.log(ch.name, "media sync: operation not served by the stand-in: %r" % (kind,))
        db.commit()
    finally:
        db.close()


def named(db, table, key, column, name, extra=None):
    """The row id of the name in the table, added when missing; 0 for no name."""
    if not name:
        return 0
    row = db.execute("SELECT %s FROM %s WHERE %s = ?" % (key, table, column), (name,)).fetchone()
    if row:
        return row[0]
    new = (db.execute("SELECT MAX(%s) FROM %s" % (key, table)).fetchone()[0] or 0) + 1
    columns, values = [key, column], [new, name]
    for k, v in (extra or {}).items():
        columns.append(k)
        values.append(v)
    db.execute("INSERT INTO %s (%s) VALUES (%s)" % (table, ", ".join(columns), ", ".join("?" * len(values))), values)
    return new


def link(db, item):
    """album_pid, item_artist_pid, genre_id, composer_pid of the item's names."""
    album_artist = named(db, "album_artist", "album_artist_pid", "album_artist",
                         item.get("album_artist") or item.get("artist"))
    return (named(db, "album", "album_pid", "album", item.get("album"), {"album_artist_pid": album_artist}),
            named(db, "item_artist", "item_artist_pid", "item_artist", item.get("artist")),
            named(db, "genre", "genre_id", "genre", item.get("genre")),
            named(db, "composer", "composer_pid", "composer", item.get("composer")))


def seconds(value, default=0):
    """A plist date as seconds since 1970."""
    try:
        return int(value.timestamp())
    except (AttributeError, ValueError, OverflowError):
        return default


def add_track(db, media, pid, item, source, asset_path):
    target = os.path.join(media, asset_path.lstrip("/"))
    move(source, target)
    folder, name = os.path.split(asset_path.strip("/"))
    row = db.execute("SELECT base_location_id FROM base_location WHERE path = ?", (folder,)).fetchone()
    if row:
        location = row[0]
    else:
        location = max(3840, (db.execute("SELECT MAX(base_location_id) FROM base_location").fetchone()[0] or 0) + 1)
        db.execute("INSERT INTO base_location VALUES (?, ?)", (location, folder))
    media_type = next((value for flag, value in MEDIA_TYPES if item.get(flag)), 8)
    album, artist, genre, composer = link(db, item)
    added = seconds(item.get("date_created"))
    for table in ("item", "item_extra", "item_store", "item_stats", "item_playback", "item_video", "artwork_token"):
        db.execute("DELETE FROM %s WHERE %s = ?" % (table, "entity_pid" if table == "artwork_token" else "item_pid"),
                   (pid,))
    db.execute("INSERT INTO item (item_pid, media_type, disc_number, track_number, album_pid, item_artist_pid,"
               " genre_id, composer_pid, base_location_id, date_added) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
               (pid, media_type, item.get("disc_number", 0), item.get("track_number", 0), album, artist, genre,
                composer, location, added))
    db.execute("INSERT INTO item_extra (item_pid, title, location, total_time_ms, date_modified, file_size,"
               " grouping, disc_count, track_count, year, comment, copyright, sort_title)"
               " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
               (pid, item.get("title", ""), name, item.get("total_time_ms", 0),
                seconds(item.get("date_modified"), added), os.path.getsize(target), item.get("grouping"),
                item.get("disc_count", 0), item.get("track_count", 0), item.get("year", 0), item.get("comment"),
                item.get("copyright"), item.get("sort_title")))
    db.execute("INSERT INTO item_store (item_pid, sync_id, feed_url) VALUES (?, ?, ?)",
               (pid, pid, item.get("podcast_url")))
    db.execute("INSERT INTO item_stats (item_pid) VALUES (?)", (pid,))
    db.execute("INSERT INTO item_playback (item_pid, sample_rate, bit_rate) VALUES (?, ?, ?)",
               (pid, item.get("sample_rate", 0), item.get("bit_rate", 0)))
    if media_type in VIDEO_TYPES:
        db.execute("INSERT INTO item_video (item_pid) VALUES (?)", (pid,))


def update_track(db, pid, item):
    row = db.execute("SELECT 1 FROM item WHERE item_pid = ?", (pid,)).fetchone()
    if row is None:
        return
    album, artist, genre, composer = link(db, item)
    db.execute("UPDATE item SET album_pid = ?, item_artist_pid = ?, genre_id = ?, composer_pid = ?,"
               " track_number = ?, disc_number = ? WHERE item_pid = ?",
               (album, artist, genre, composer, item.get("track_number", 0), item.get("disc_number", 0), pid))
    db.execute("UPDATE item_extra SET title = coalesce(?, title), year = ?, comment = ?, date_modified = ?"
               " WHERE item_pid = ?", (item.get("title"), item.get("year", 0), item.get("comment"),
                                      seconds(item.get("date_modified")), pid))


def delete_track(db, media, pid):
    row = db.execute("SELECT base_location.path, item_extra.location FROM item"
                     " LEFT JOIN base_location ON item.base_location_id = base_location.base_location_id"
                     " LEFT JOIN item_extra ON item.item_pid = item_extra.item_pid WHERE item.item_pid = ?",
                     (pid,)).fetchone()
    if row is None:
        return False
    if row[0] and row[1]:
        path = os.path.join(media, row[0], row[1])
        if os.path.isfile(path):
            os.remove(path)
    for table in ("item", "item_extra", "item_store", "item_stats", "item_playback", "item_video", "container_item"):
        db.execute("DELETE FROM %s WHERE item_pid = ?" % table, (pid,))
    db.execute("DELETE FROM artwork_token WHERE entity_pid = ?", (pid,))
    return True


def save_container(db, pid, item, items):
    if db.execute("SELECT 1 FROM container WHERE container_pid = ?", (pid,)).fetchone():
        db.execute("UPDATE container SET name = ? WHERE container_pid = ?", (item.get("name", ""), pid))
    else:
        order = (db.execute("SELECT MAX(name_order) FROM container").fetchone()[0] or 0) + 1
        db.execute("INSERT INTO container (container_pid, name, name_order) VALUES (?, ?, ?)",
                   (pid, item.get("name", ""), order))
    db.execute("DELETE FROM container_item WHERE container_pid = ?", (pid,))
    for position, member in enumerate(items):
        db.execute("INSERT INTO container_item (container_pid, item_pid, position) VALUES (?, ?, ?)",
                   (pid, member, position))


def read_ringtones(media):
    path = os.path.join(media, RINGTONES)
    if not os.path.isfile(path):
        return {"Ringtones": {}}
    with open(path, "rb") as f:
        return plistlib.load(f)


def write_ringtones(media, plist):
    with open(os.path.join(media, RINGTONES), "wb") as f:
        plistlib.dump(plist, f, fmt=plistlib.FMT_BINARY)


def add_ringtone(media, pid, item, source, asset_path):
    name = os.path.basename(asset_path.rstrip("/"))
    move(source, os.path.join(media, "iTunes_Control/Ringtones", name))
    plist = read_ringtones(media)
    plist.setdefault("Ringtones", {})[name] = {"GUID": "%x" % pid, "Name": item.get("title", ""), "PID": pid,
                                               "Protected Content": False,
                                               "Total Time": int(item.get("total_time_ms", 0))}
    write_ringtones(media, plist)


def delete_ringtone(media, pid):
    plist = read_ringtones(media)
    tones = plist.get("Ringtones") or {}
    for name, entry in list(tones.items()):
        if isinstance(entry, dict) and entry.get("PID") == pid:
            del tones[name]
            path = os.path.join(media, "iTunes_Control/Ringtones", name if os.path.splitext(name)[1] else name + ".m4r")
            if os.path.isfile(path):
                os.remove(path)
            write_ringtones(media, plist)
            return True
    return False


def memo_store(ch, media):
    major = int(str(ch.lockdown().get("ProductVersion", "12")).split(".")[0])
    if major >= 12:
        return os.path.join(media, "Recordings/CloudRecordings.db"), "ZCLOUDRECORDING", "CloudRecording"
    return os.path.join(media, "Recordings/Recordings.db"), "ZRECORDING", "Recording"


def add_memo(ch, media, pid, item, source, asset_path):
    name = os.path.basename(asset_path.rstrip("/"))
    move(source, os.path.join(media, "Recordings", name))
    path, table, entity = memo_store(ch, media)
    if not os.path.isfile(path):
        return
    db = sqlite3.connect(path)
    try:
        pk = (db.execute("SELECT MAX(Z_PK) FROM %s" % table).fetchone()[0] or 0) + 1
        date = seconds(item.get("date_created")) - SECONDS_1970_TO_2001
        duration = item.get("total_time_ms", 0) / 1000.0
        db.execute("INSERT INTO %s (Z_PK, Z_ENT, Z_OPT, ZFLAGS, ZDATE, ZDURATION, ZLOCALDURATION, ZCUSTOMLABEL,"
                   " ZENCRYPTEDTITLE, ZPATH, ZIPODPERSISTENTID) VALUES (?, 1, 1, 0, ?, ?, ?, ?, ?, ?, ?)" % table,
                   (pk, date, duration, duration, item.get("title"), item.get("title"),
                    "/var/mobile/Media/Recordings/" + name, pid))
        db.execute("UPDATE Z_PRIMARYKEY SET Z_MAX = max(Z_MAX, ?) WHERE Z_NAME = ?", (pk, entity))
        db.commit()
    finally:
        db.close()


def delete_memo(ch, media, pid):
    path, table, _entity = memo_store(ch, media)
    if not os.path.isfile(path):
        return False
    db = sqlite3.connect(path)
    try:
        row = db.execute("SELECT Z_PK, ZPATH FROM %s WHERE Z_PK = ? OR ZIPODPERSISTENTID = ?" % table,
                         (pid, pid)).fetchone()
        if row is None:
            return False
        db.execute("DELETE FROM %s WHERE Z_PK = ?" % table, (row[0],))
        db.commit()
    finally:
        db.close()
    audio = os.path.join(media, "Recordings", os.path.basename(row[1] or ""))
    if row[1] and os.path.isfile(audio):
        os.remove(audio)
    return True
