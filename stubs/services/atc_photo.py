"""Stand-in for the iPhone (there is no device here): the photo sync of com.apple.atc (data class "Photo"),
as the device's side of Photos/PhotoSyncTask.cs. com.apple.atc.py hands it a "RequestingSync" whose
Dataclasses name "Photo":

  RequestingSync           -> ReadyForSync (the Photo anchor) and SyncAllowed
  FinishedSyncingMetadata  -> reads Media/Photos/Sync/PhotoLibrary.plist (the host wrote it over AFC);
                              asks for the assets it lists and the library lacks in one AssetManifest
  FileComplete / FileError -> the asset was put at Media/Airlock/Photo/<AssetID> (else at its
                              AssetPath) / could not be sent
  then it applies the plist to PhotoData/Photos.sqlite and answers SyncFinished (SyncFailed when the
  plist can't be read; nothing is applied when the host sends SyncFailed):
  - a synced photo (ZSAVEDASSETTYPE 256) the plist no longer lists is deleted, file included;
  - a received asset becomes a synced photo PhotoData/Sync/100SYNCD/IMG_nnnn.<ext of originalFileName>
    with the plist's uuid, dates (1904-based), caption, favourite and video flag; an asset sent with
    its thumbnails (.mthmb: the blocks, then a node (id, offset, size) a format and a 52-byte trailer
    ending in "imth", all big-endian) gives the block of the separate-file format (4035-4037: the
    picture itself);
  - the albums synced from the computer (ZKIND 1550) become the plist's albums of subclass 1 (title,
    assets in order); one the plist no longer lists is deleted. The device's own albums (ZKIND 2) are
    left alone; the library album (subclass 5) is the synced photos themselves.
The plist is kept as PhotoLibrary.plist.lastsynced. PowerAssertion, StatusMessage, FileProgress, Ping
and Pong are taken silently.
"""
import os
import plistlib
import shutil
import sqlite3
import struct
import time

import standin

DATACLASS = "Photo"
SYNC_DIR = "PhotoData/Sync/100SYNCD"
SECONDS_1904_TO_2001 = 978307200 + 2082844800
UTIS = {".jpg": "public.jpeg", ".jpeg": "public.jpeg", ".png": "public.png", ".gif": "com.compuserve.gif",
        ".heic": "public.heic", ".mov": "com.apple.quicktime-movie", ".mp4": "public.mpeg-4"}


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
    wanted, received, failed = None, {}, set()
    while True:
        message = ch.recv_plist()
        command = message.get("Command") if isinstance(message, dict) else None
        params = (message.get("params") or message.get("Params") or {}) if isinstance(message, dict) else {}
        if command == "FinishedSyncingMetadata":
            library = read_library(media)
            if library is None:
                send(ch, session, "SyncFailed", {"Dataclass": DATACLASS, "ErrorCode": -1})
                return
            with sqlite3.connect(os.path.join(media, "PhotoData/Photos.sqlite")) as db:
                known = {row[0] for row in db.execute("SELECT ZUUID FROM ZGENERICASSET")}
            wanted = [item["uuid"] for item in library["updates"]
                      if item.get("itemType") == "Asset" and item.get("uuid") not in known]
            if wanted:
                send(ch, session, "AssetManifest", {"AssetManifest": {DATACLASS: [
                    {"AssetID": uuid, "AssetType": "Photo", "IsDownload": False} for uuid in wanted]}})
        elif command == "FileComplete":
            received[params.get("AssetID")] = params.get("AssetPath", "")
        elif command == "FileError":
            failed.add(params.get("AssetID"))
        elif command == "SyncFailed":
            return
        elif command not in ("PowerAssertion", "StatusMessage", "FileProgress", "Ping", "Pong"):
            standin.log(ch.name, "photo sync: command not served by the stand-in: %r" % (command,))
        if wanted is not None and all(uuid in received or uuid in failed for uuid in wanted):
            apply(media, library, received)
            shutil.copyfile(os.path.join(media, "Photos/Sync/PhotoLibrary.plist"),
                            os.path.join(media, "Photos/Sync/PhotoLibrary.plist.lastsynced"))
            send(ch, session, "SyncFinished", {"Dataclass": DATACLASS})
            return


def read_library(media):
    try:
        with open(os.path.join(media, "Photos/Sync/PhotoLibrary.plist"), "rb") as f:
            library = plistlib.load(f)
        library["updates"] = [item for item in library.get("updates", []) if isinstance(item, dict)]
        return library
    except (OSError, plistlib.InvalidFileException, ValueError, AttributeError):
        return None


def original(data):
    """The picture of an asset sent with its thumbnails (see the header), else the data itself."""
    if len(data) < 52 or data[-4:] != b"imth":
        return data
    self_offset = struct.unpack(">i", data[-52 + 20:-52 + 24])[0]
    nodes = [struct.unpack(">iII", data[at:at + 12]) for at in range(self_offset, len(data) - 52, 12)]
    for format_id, offset, size in nodes:
        if format_id in (4035, 4036, 4037):
            return data[offset:offset + size]
    return data


def apply(media, library, received):
    assets = {item["uuid"]: item for item in library["updates"] if item.get("itemType") == "Asset"}
    albums = [item for item in library["updates"] if item.get("itemType") == "Album" and item.get("subclass") == 1]
    db = sqlite3.connect(os.path.join(media, "PhotoData/Photos.sqlite"))
    try:
        supers = dict(db.execute("SELECT Z_NAME, Z_SUPER FROM Z_PRIMARYKEY"))
        join = "Z_%dASSETS" % supers.get("FaceAlbum", supers.get("LegacyFaceAlbum", 16))
        album_col, asset_col = "Z_%dALBUMS" % supers.get("FaceAlbum", 16), "Z_%dASSETS" % supers.get("Asset", 33)
        fok_col = "Z_FOK_%dASSETS" % supers.get("Asset", 33)
        for pk, uuid, directory, name in db.execute(
                "SELECT Z_PK, ZUUID, ZDIRECTORY, ZFILENAME FROM ZGENERICASSET WHERE ZSAVEDASSETTYPE = 256").fetchall():
            if uuid not in assets:
                path = os.path.join(media, directory or "", name or "")
                if name and os.path.isfile(path):
                    os.remove(path)
                db.execute("DELETE FROM ZGENERICASSET WHERE Z_PK = ?", (pk,))
                db.execute("DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = ?", (pk,))
                db.execute("DELETE FROM %s WHERE %s = ?" % (join, asset_col), (pk,))
        now = time.time() - 978307200
        for uuid, asset_path in received.items():
            item = assets.get(uuid)
            source = os.path.join(media, "Airlock/Photo", uuid)
            if not os.path.isfile(source):
                source = os.path.join(media, asset_path.lstrip("/"))
            if item is None or not os.path.isfile(source):
                continue
            ext = os.path.splitext(item.get("originalFileName") or "")[1].upper() or ".JPG"
            os.makedirs(os.path.join(media, SYNC_DIR), exist_ok=True)
            number = 1
            while os.path.exists(os.path.join(media, SYNC_DIR, "IMG_%04d%s" % (number, ext))):
                number += 1
            name = "IMG_%04d%s" % (number, ext)
            with open(source, "rb") as f:
                data = original(f.read())
            with open(os.path.join(media, SYNC_DIR, name), "wb") as f:
                f.write(data)
            os.remove(source)
            size = os.path.getsize(os.path.join(media, SYNC_DIR, name))
            pk = (db.execute("SELECT MAX(Z_PK) FROM ZGENERICASSET").fetchone()[0] or 0) + 1
            thumb = (db.execute("SELECT MAX(ZTHUMBNAILINDEX) FROM ZGENERICASSET").fetchone()[0] or 0) + 1
            created = item.get("exposureDate", SECONDS_1904_TO_2001) - SECONDS_1904_TO_2001
            modified = item.get("modificationDate", SECONDS_1904_TO_2001) - SECONDS_1904_TO_2001
            db.execute("INSERT INTO ZGENERICASSET (Z_PK, Z_ENT, Z_OPT, ZCOMPLETE, ZCUSTOMRENDEREDVALUE, ZFAVORITE,"
                       " ZHASADJUSTMENTS, ZHIDDEN, ZKIND, ZKINDSUBTYPE, ZSAVEDASSETTYPE, ZTHUMBNAILINDEX,"
                       " ZTRASHEDSTATE, ZADDITIONALATTRIBUTES, ZADDEDDATE, ZDATECREATED, ZMODIFICATIONDATE,"
                       " ZSORTTOKEN, ZDIRECTORY, ZFILENAME, ZUNIFORMTYPEIDENTIFIER, ZUUID)"
                       " VALUES (?, 34, 1, 1, 0, ?, 0, 0, ?, 0, 256, ?, 0, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                       (pk, int(bool(item.get("isFavorite"))), int(bool(item.get("isVideo"))), thumb, pk, now,
                        created, modified, now, SYNC_DIR, name, UTIS.get(ext.lower(), "public.data"), uuid))
            db.execute("INSERT INTO ZADDITIONALASSETATTRIBUTES (Z_PK, Z_ENT, Z_OPT, ZCAMERACAPTUREDEVICE,"
                       " ZLOCATIONHASH, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALWIDTH, ZASSET,"
                       " ZORIGINALFILENAME, ZTITLE) VALUES (?, 40, 1, 0, 0, ?, 0, 0, ?, ?, ?)",
                       (pk, size, pk, item.get("originalFileName") or name, item.get("caption") or None))
        wanted_albums = {album["uuid"]: album for album in albums}
        for pk, uuid in db.execute("SELECT Z_PK, ZUUID FROM ZGENERICALBUM WHERE ZKIND = 1550").fetchall():
            if uuid not in wanted_albums:
                db.execute("DELETE FROM ZGENERICALBUM WHERE Z_PK = ?", (pk,))
                db.execute("DELETE FROM %s WHERE %s = ?" % (join, album_col), (pk,))
        for uuid, album in wanted_albums.items():
            row = db.execute("SELECT Z_PK FROM ZGENERICALBUM WHERE ZUUID = ?", (uuid,)).fetchone()
            if row is None:
                pk = (db.execute("SELECT MAX(Z_PK) FROM ZGENERICALBUM").fetchone()[0] or 0) + 1
                db.execute("INSERT INTO ZGENERICALBUM (Z_PK, Z_ENT, Z_OPT, ZCACHEDCOUNT, ZCLOUDLOCALSTATE, ZKIND,"
                           " ZTRASHEDSTATE, ZCREATIONDATE, ZTITLE, ZUUID) VALUES (?, 17, 1, 0, 0, 1550, 0, ?, ?, ?)",
                           (pk, now, album.get("albumName"), uuid))
            else:
                pk = row[0]
            db.execute("DELETE FROM %s WHERE %s = ?" % (join, album_col), (pk,))
            members = []
            for asset_uuid in album.get("assetUUIDs", []):
                asset = db.execute("SELECT Z_PK FROM ZGENERICASSET WHERE ZUUID = ?", (asset_uuid,)).fetchone()
                if asset is not None and asset[0] not in members:
                    members.append(asset[0])
            for order, asset_pk in enumerate(members, 1):
                db.execute("INSERT INTO %s (%s, %s, %s) VALUES (?, ?, ?)" % (join, album_col, asset_col, fok_col),
                           (pk, asset_pk, order * 1024))
            key = db.execute("SELECT Z_PK FROM ZGENERICASSET WHERE ZUUID = ?", (album.get("keyAssetUUID"),)).fetchone()
            db.execute("UPDATE ZGENERICALBUM SET ZTITLE = ?, ZCACHEDCOUNT = ?, ZKEYASSET = ? WHERE Z_PK = ?",
                       (album.get("albumName"), len(members), key[0] if key else (members[0] if members else None), pk))
        db.commit()
    finally:
        db.close()
