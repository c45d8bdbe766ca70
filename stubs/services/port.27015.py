"""Stand-in for the iPhone (there is no device here): the helper app on the phone (bundle id
com.syromex.mobilegoforios) on the port it listens on, 27015, as Protocols/AppGuardService.cs talks to it:
a 4-byte big-endian length + plist a message; each request names itself under "Request" and is answered
with the same "Request" and an "ErrorCode" (AppGuardErrorCode: 0 is success, 1 unknown). The app runs
only while the device folder's apps.plist lists it; otherwise the connection is closed at once, as when
nothing answers. Its photo side works on Media/PhotoData/Photos.sqlite:
  Query (Query: AccessPhoto | ...)  0: the app may read the photos
  Connect (QueryType)               0
  SimilarPhoto (StartTime, EndTime: seconds since 1970)
                                    0 and "data": the groups (2 or more) of camera-roll photos taken in
                                    that time whose files hold the same bytes, as lists of their ZUUIDs
  delete_track (Items: FileName, uid)
                                    0: the camera-roll photos with those uids go to Recently Deleted
                                    (ZTRASHEDSTATE 1), as the Photos app does
  Insert_track (FileName, CreateTime, Album, Index, TotalCount)
                                    0: the file the host put in the app's Documents/PhotoSync/ becomes a
                                    camera-roll photo DCIM/100APPLE/IMG_nnnn.<ext>, in the device album
                                    Album (made when missing) if given; 1 when the file is not there
  Complete (State)                  0: the work asked for is done (it is done at once here)
  AddApplications (Count, Applications: bundle id -> appName, bundle_id, icon, track_id)
                                    0: the apps to get from the App Store; the request is kept in
                                    <device>/guard_applications.plist (1 when Count and Applications
                                    disagree)
  Stop                              (no answer)
Other requests are logged and answered 1.
"""
import datetime
import hashlib
import os
import plistlib
import sqlite3
import time
import uuid

import standin

APP = "com.syromex.mobilegoforios"
SUCCESS, UNKNOWN = 0, 1
SECONDS_1970_TO_2001 = 978307200
CAMERA_TYPES = (0, 1, 3, 5, 6)
UTIS = {".jpg": "public.jpeg", ".jpeg": "public.jpeg", ".png": "public.png", ".gif": "com.compuserve.gif",
        ".heic": "public.heic", ".mov": "com.apple.quicktime-movie", ".mp4": "public.mpeg-4"}


def serve(ch):
    app = next((a for a in ch.apps() if a.get("CFBundleIdentifier") == APP), None)
    if app is None:
        return
    media = ch.fs("var/mobile/Media")
    while True:
        request = ch.recv_plist()
        name = request.get("Request") if isinstance(request, dict) else None
        answer = {"Request": name, "ErrorCode": SUCCESS}
        if name in ("Query", "Connect", "Complete"):
            pass
        elif name == "Stop":
            continue
        elif name == "SimilarPhoto":
            answer["data"] = similar(media, request.get("StartTime"), request.get("EndTime"))
        elif name == "delete_track":
            delete(media, [item.get("uid") for item in request.get("Items", [])])
        elif name == "AddApplications":
            applications = request.get("Applications") or {}
            if request.get("Count") != len(applications):
                answer["ErrorCode"] = UNKNOWN
            else:
                with open(ch.path("guard_applications.plist"), "wb") as f:
                    plistlib.dump(request, f)
        elif name == "Insert_track":
            source = os.path.join(ch.fs(app.get("Container", "")), "Documents/PhotoSync", request.get("FileName", ""))
            if not app.get("Container") or not os.path.isfile(source):
                answer["ErrorCode"] = UNKNOWN
            else:
                insert(media, source, request.get("CreateTime"), request.get("Album"))
        else:
            standin.log(ch.name, "request not served by the stand-in: %r" % (name,))
            answer["ErrorCode"] = UNKNOWN
        ch.send_plist(answer)


def connect(media):
    return sqlite3.connect(os.path.join(media, "PhotoData/Photos.sqlite"))


def similar(media, start, end):
    start = -1e18 if start is None else float(start) - SECONDS_1970_TO_2001
    end = 1e18 if end is None else float(end) - SECONDS_1970_TO_2001
    groups = {}
    with connect(media) as db:
        rows = db.execute("SELECT ZUUID, ZDIRECTORY, ZFILENAME, ZDATECREATED FROM ZGENERICASSET WHERE ZTRASHEDSTATE = 0"
                          " AND ZSAVEDASSETTYPE IN (0, 1, 3, 5, 6) ORDER BY Z_PK").fetchall()
    for uid, directory, name, created in rows:
        path = os.path.join(media, directory or "", name or "")
        if name and os.path.isfile(path) and start <= (created or 0) <= end:
            with open(path, "rb") as f:
                groups.setdefault(hashlib.sha1(f.read()).hexdigest(), []).append(uid)
    return [uids for uids in groups.values() if len(uids) > 1]


def delete(media, uids):
    now = time.time() - SECONDS_1970_TO_2001
    with connect(media) as db:
        for uid in uids:
            db.execute("UPDATE ZGENERICASSET SET ZTRASHEDSTATE = 1, ZTRASHEDDATE = ? WHERE ZUUID = ?"
                       " AND ZSAVEDASSETTYPE IN (0, 1, 3, 5, 6)", (now, uid))


def insert(media, source, created, album):
    ext = os.path.splitext(source)[1].upper() or ".JPG"
    folder = os.path.join(media, "DCIM/100APPLE")
    os.makedirs(folder, exist_ok=True)
    taken = {os.path.splitext(n)[0] for n in os.listdir(folder)}
    number = 1
    while "IMG_%04d" % number in taken:
        number += 1
    name = "IMG_%04d%s" % (number, ext)
    os.replace(source, os.path.join(folder, name))
    now = time.time() - SECONDS_1970_TO_2001
    if isinstance(created, datetime.datetime):
        created = created.replace(tzinfo=datetime.timezone.utc).timestamp() - SECONDS_1970_TO_2001
    else:
        created = now
    with connect(media) as db:
        pk = (db.execute("SELECT MAX(Z_PK) FROM ZGENERICASSET").fetchone()[0] or 0) + 1
        thumb = (db.execute("SELECT MAX(ZTHUMBNAILINDEX) FROM ZGENERICASSET").fetchone()[0] or 0) + 1
        db.execute("INSERT INTO ZGENERICASSET (Z_PK, Z_ENT, Z_OPT, ZCOMPLETE, ZCUSTOMRENDEREDVALUE, ZFAVORITE,"
                   " ZHASADJUSTMENTS, ZHIDDEN, ZKIND, ZKINDSUBTYPE, ZSAVEDASSETTYPE, ZTHUMBNAILINDEX, ZTRASHEDSTATE,"
                   " ZADDITIONALATTRIBUTES, ZADDEDDATE, ZDATECREATED, ZMODIFICATIONDATE, ZSORTTOKEN, ZDIRECTORY,"
                   " ZFILENAME, ZUNIFORMTYPEIDENTIFIER, ZUUID)"
                   " VALUES (?, 34, 1, 1, 0, 0, 0, 0, ?, 0, 3, ?, 0, ?, ?, ?, ?, ?, 'DCIM/100APPLE', ?, ?, ?)",
                   (pk, int(ext in (".MOV", ".MP4")), thumb, pk, now, created, created, now, name,
                    UTIS.get(ext.lower(), "public.data"), str(uuid.uuid4()).upper()))
        db.execute("INSERT INTO ZADDITIONALASSETATTRIBUTES (Z_PK, Z_ENT, Z_OPT, ZCAMERACAPTUREDEVICE, ZLOCATIONHASH,"
                   " ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALWIDTH, ZASSET, ZORIGINALFILENAME)"
                   " VALUES (?, 40, 1, 0, 0, ?, 0, 0, ?, ?)",
                   (pk, os.path.getsize(os.path.join(folder, name)), pk, os.path.basename(source)))
        if album:
            supers = dict(db.execute("SELECT Z_NAME, Z_SUPER FROM Z_PRIMARYKEY"))
            face, asset = supers.get("FaceAlbum", 16), supers.get("Asset", 33)
            row = db.execute("SELECT Z_PK FROM ZGENERICALBUM WHERE ZKIND = 2 AND ZTITLE = ?", (album,)).fetchone()
            if row is None:
                album_pk = (db.execute("SELECT MAX(Z_PK) FROM ZGENERICALBUM").fetchone()[0] or 0) + 1
                db.execute("INSERT INTO ZGENERICALBUM (Z_PK, Z_ENT, Z_OPT, ZCACHEDCOUNT, ZCLOUDLOCALSTATE, ZKIND,"
                           " ZTRASHEDSTATE, ZCREATIONDATE, ZTITLE, ZUUID) VALUES (?, 17, 1, 0, 0, 2, 0, ?, ?, ?)",
                           (album_pk, now, album, str(uuid.uuid4()).upper()))
            else:
                album_pk = row[0]
            order = db.execute("SELECT COUNT(*) FROM Z_%dASSETS WHERE Z_%dALBUMS = ?" % (face, face), (album_pk,)).fetchone()[0]
            db.execute("INSERT INTO Z_%dASSETS (Z_%dALBUMS, Z_%dASSETS, Z_FOK_%dASSETS) VALUES (?, ?, ?)"
                       % (face, face, asset, asset), (album_pk, pk, (order + 1) * 1024))
            db.execute("UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT + 1 WHERE Z_PK = ?", (album_pk,))
