"""Stand-in for the iPhone (there is no device here): the service com.apple.mobilebackup2 (backup,
restore and the backup password), as BackupService / BackupTask / RestoreTask / BackupPasswordTask
speak it: DeviceLink version exchange (300), "Hello", then one request ("Backup", "Restore" or
"ChangePassword") as ["DLMessageProcessMessage", {...}]; the device drives the rest with DeviceLink
messages and ends with ["DLMessageProcessMessage", {"ErrorCode": n}].

The phone's files are the device folder's fs/ (the phone's root); backup domains map to it so:
  HomeDomain            fs/var/mobile, less Media/, Containers/, Library/Caches/, Library/SMS/Attachments/ and
                        Library/Recordings/
  MediaDomain           fs/var/mobile, only Media/ (less DCIM/ and PhotoData/), Library/SMS/Attachments/ and
                        Library/Recordings/ (the voice memos from iOS 15)
  CameraRollDomain      fs/var/mobile, only Media/DCIM/ and Media/PhotoData/
  WirelessDomain        fs/var/wireless
  SystemPreferencesDomain fs/var/preferences
  AppDomain-<id>        the data container of app <id> in apps.plist ("Container")
  AppDomainGroup-<id>   the app group container <id> of an app in apps.plist ("GroupContainers")
(relative paths are taken from the domain's root, e.g. HomeDomain "Library/SMS/sms.db").

Backup: the device asks for the host's previous UDID/Manifest.db and UDID/Status.plist, asks for free
space, uploads every file whose record is not in that manifest with the same size and time (as
UDID/xx/fileid, xx = the first two characters of the file id, the SHA-1 of "domain-relativePath"), then
Manifest.db (Files, Properties), Manifest.plist and Status.plist, and removes the previous backup's
files that are gone from the phone. Before iOS 10 (lockdown ProductVersion) the layout is the older
one: the manifest is Manifest.mbdb and the files are UDID/fileid. Files are sent unencrypted even while
a backup password is set.
Restore: the device asks for the manifest (UDID/Manifest.db, or UDID/Manifest.mbdb before iOS 10), then
for the files of its records, and writes each back to its domain's folder (folders are created;
RestoreShouldReboot unplugs the device for a moment).
ChangePassword: the backup password is kept in <device>/.backup_password and lockdown's
com.apple.mobile.backup/WillEncrypt follows it. A wrong old password is refused with 207; adding one
when one is set with 22; no password at all while one is set (a clear without the password) drops the
link and "reboots" (unplugs for a moment) with the password cleared.
"""
import datetime
import hashlib
import io
import os
import plistlib
import sqlite3
import struct
import subprocess
import sys
import tempfile
import time

import standin

VERSION_MAJOR = 300
VERSION_MINOR = 0
CODE_SUCCESS, CODE_ERROR, CODE_DATA = 0x00, 0x06, 0x0C
CHUNK = 0x10000
ERR_WRONG_PASSWORD, ERR_INVALID = 207, 22


# ---------------------------------------------------------------- domains
def domains(ch):
    """[(domain, host root, include(relative path) -> bool)]"""
    mobile = ch.fs("var/mobile")

    def home(rel):
        return not (rel.startswith(("Media/", "Containers/", "Library/Caches/", "Library/SMS/Attachments/",
                                    "Library/Recordings/")))

    def media(rel):
        return (rel.startswith("Media/") and not rel.startswith(("Media/DCIM/", "Media/PhotoData/"))) \
            or rel.startswith(("Library/SMS/Attachments/", "Library/Recordings/"))

    def camera(rel):
        return rel.startswith(("Media/DCIM/", "Media/PhotoData/"))

    everything = (lambda rel: True)
    result = [("HomeDomain", mobile, home), ("MediaDomain", mobile, media), ("CameraRollDomain", mobile, camera),
              ("WirelessDomain", ch.fs("var/wireless"), everything),
              ("SystemPreferencesDomain", ch.fs("var/preferences"), everything)]
    for app in ch.apps():
        if app.get("Container"):
            result.append(("AppDomain-" + app["CFBundleIdentifier"], ch.fs(app["Container"]), everything))
        for group, folder in (app.get("GroupContainers") or {}).items():
            result.append(("AppDomainGroup-" + group, ch.fs(folder), everything))
    return result


def domain_root(ch, domain):
    for name, root, _include in domains(ch):
        if name == domain:
            return root
    return None


def device_path(ch, host):
    rel = os.path.relpath(host, ch.fs())
    return "/" + rel.replace(os.sep, "/")


def file_id(domain, rel):
    return hashlib.sha1(("%s-%s" % (domain, rel)).encode("utf-8")).hexdigest()


def phone_records(ch):
    """Every file and folder of every domain: dicts fileID, domain, relativePath, flags, host, size, mtime."""
    records = {}
    for domain, root, include in domains(ch):
        if not os.path.isdir(root):
            continue
        for top, dirs, names in os.walk(root):
            dirs.sort()
            for name in dirs + sorted(names):
                host = os.path.join(top, name)
                rel = os.path.relpath(host, root).replace(os.sep, "/")
                is_dir = os.path.isdir(host) and not os.path.islink(host)
                if not include(rel + ("/" if is_dir else "")):
                    continue
                st = os.lstat(host)
                fid = file_id(domain, rel)
                records[fid] = {"fileID": fid, "domain": domain, "relativePath": rel,
                                "flags": 2 if is_dir else (4 if os.path.islink(host) else 1),
                                "host": host, "size": 0 if is_dir else st.st_size, "mtime": int(st.st_mtime),
                                "mode": st.st_mode, "inode": st.st_ino}
    return records


def mbfile_blob(rec):
    """The Files.file column: an NSKeyedArchiver archive of the record's MBFile."""
    mbfile = {"$class": plistlib.UID(3), "RelativePath": plistlib.UID(2), "Size": rec["size"],
              "LastModified": rec["mtime"], "Birth": rec["mtime"], "LastStatusChange": rec["mtime"],
              "Mode": rec["mode"], "InodeNumber": rec["inode"], "UserID": 501, "GroupID": 501,
              "Flags": 0, "ProtectionClass": 3}
    archive = {"$version": 100000, "$archiver": "NSKeyedArchiver", "$top": {"root": plistlib.UID(1)},
               "$objects": ["$null", mbfile, rec["relativePath"],
                            {"$classname": "MBFile", "$classes": ["MBFile", "NSObject"]}]}
    return plistlib.dumps(archive, fmt=plistlib.FMT_BINARY)


def blob_size_time(blob):
    try:
        objects = plistlib.loads(blob)["$objects"]
        return objects[1].get("Size"), objects[1].get("LastModified")
    except Exception:
        return None, None


# ---------------------------------------------------------------- DeviceLink file transfer
def dl(ch, *items):
    ch.send_plist(list(items))


def process_result(ch, code, description=None):
    result = {"ErrorCode": code}
    if description:
        result["ErrorDescription"] = description
    dl(ch, "DLMessageProcessMessage", result)


def status_response(ch):
    """The host's ["DLMessageStatusResponse", code, text, argument]."""
    answer = ch.recv_plist()
    if isinstance(answer, list) and answer and answer[0] == "DLMessageDisconnect":
        raise standin.Closed()  # the host stopped the backup (e.g. cancelled)
    if not (isinstance(answer, list) and answer and answer[0] == "DLMessageStatusResponse"):
        raise ValueError("expected a status response, got %r" % (answer,))
    return answer


def download(ch, names, progress=0.0):
    """Asks the host for files; {name: bytes} of those it sent (missing ones are absent)."""
    dl(ch, "DLMessageDownloadFiles", names, progress)
    files = {}
    while True:
        (length,) = struct.unpack(">I", ch.recv_exact(4))
        if length == 0:
            break
        name = ch.recv_exact(length).decode("utf-8")
        data = io.BytesIO()
        while True:
            (length,) = struct.unpack(">I", ch.recv_exact(4))
            chunk = ch.recv_exact(length)
            if chunk[0] == CODE_DATA:
                data.write(chunk[1:])
                continue
            if chunk[0] == CODE_SUCCESS:
                files[name] = data.getvalue()
            break
    status_response(ch)
    return files


def upload(ch, items, progress):
    """items: [(device name, backup name, bytes or host path)]; the host answers with a status."""
    dl(ch, "DLMessageUploadFiles", {backup: {} for _d, backup, _c in items}, progress)
    for dname, backup, content in items:
        for text in (dname, backup):
            raw = text.encode("utf-8")
            ch.send_raw(struct.pack(">I", len(raw)) + raw)
        if isinstance(content, bytes):
            stream = io.BytesIO(content)
        else:
            stream = open(content, "rb")
        with stream:
            while True:
                block = stream.read(CHUNK)
                if not block:
                    break
                ch.send_raw(struct.pack(">I", len(block) + 1) + bytes([CODE_DATA]) + block)
        ch.send_raw(struct.pack(">I", 1) + bytes([CODE_SUCCESS]))
    ch.send_raw(struct.pack(">I", 0))
    return status_response(ch)


# ---------------------------------------------------------------- password and reboot
def password_file(ch):
    return ch.path(".backup_password")


def stored_password(ch):
    try:
        with open(password_file(ch), encoding="utf-8") as f:
            return f.read()
    except FileNotFoundError:
        return None


def set_password(ch, password):
    if password is None:
        if os.path.exists(password_file(ch)):
            os.remove(password_file(ch))
    else:
        with open(password_file(ch), "w", encoding="utf-8") as f:
            f.write(password)
    values = ch.lockdown()
    values.setdefault("com.apple.mobile.backup", {})["WillEncrypt"] = password is not None
    with open(ch.path("lockdown.plist"), "wb") as f:
        plistlib.dump(values, f, fmt=plistlib.FMT_XML)


def reboot(ch, seconds=3):
    """Unplugs the device (<device>/.unplug) and plugs it in again after a moment, as a reboot."""
    unplug = ch.path(".unplug")
    open(unplug, "w").close()
    subprocess.Popen([sys.executable, "-c", "import os,sys,time; time.sleep(float(sys.argv[2])); "
                      "os.path.exists(sys.argv[1]) and os.remove(sys.argv[1])", unplug, str(seconds)],
                     start_new_session=True, stdin=subprocess.DEVNULL)


def change_password(ch, request):
    old, new = request.get("OldPassword"), request.get("NewPassword")
    current = stored_password(ch)
    if old is None and new is None:
        if current is None:
            return process_result(ch, 0)
        set_password(ch, None)
        reboot(ch)
        raise standin.Closed()
    if old is not None and old != current:
        return process_result(ch, ERR_WRONG_PASSWORD, "Wrong backup password")
    if old is None and current is not None:
        return process_result(ch, ERR_INVALID, "A backup password is already set")
    set_password(ch, new)
    process_result(ch, 0)


# ---------------------------------------------------------------- backup
def write_manifest_db(records):
    with tempfile.NamedTemporaryFile(suffix=".db", delete=False) as tmp:
        path = tmp.name
    try:
        db = sqlite3.connect(path)
        db.execute("CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)")
        db.execute("CREATE INDEX FilesDomainIdx ON Files(domain)")
        db.execute("CREATE INDEX FilesRelativePathIdx ON Files(relativePath)")
        db.execute("CREATE INDEX FilesFlagsIdx ON Files(flags)")
        db.execute("CREATE TABLE Properties (key TEXT PRIMARY KEY, value BLOB)")
        db.executemany("INSERT INTO Files VALUES (?, ?, ?, ?, ?)",
                       [(r["fileID"], r["domain"], r["relativePath"], r["flags"], mbfile_blob(r)) for r in records])
        db.commit()
        db.close()
        with open(path, "rb") as f:
            return f.read()
    finally:
        os.remove(path)


def read_manifest_db(data):
    """{fileID: (domain, relativePath, flags, (size, mtime))} of a Manifest.db given as bytes."""
    with tempfile.NamedTemporaryFile(suffix=".db", delete=False) as tmp:
        tmp.write(data)
        path = tmp.name
    try:
        db = sqlite3.connect(path)
        rows = db.execute("SELECT fileID, domain, relativePath, flags, file FROM Files").fetchall()
        db.close()
        return {r[0]: (r[1], r[2], r[3], blob_size_time(r[4])) for r in rows}
    except sqlite3.DatabaseError:
        return {}
    finally:
        os.remove(path)


def write_mbdb(records):
    """Manifest.mbdb (before iOS 10): "mbdb" 5 0, then per record domain, path, link target, digest and
    key as [u16 length][bytes] (0xFFFF: none), mode u16, inode u64, uid, gid u32, mtime, atime, ctime
    u32, size u64, protection class u8, property count u8 (big-endian)."""
    out = io.BytesIO()
    out.write(b"mbdb\x05\x00")

    def text(value):
        if value is None:
            out.write(b"\xff\xff")
        else:
            raw = value.encode("utf-8")
            out.write(struct.pack(">H", len(raw)) + raw)
    for r in records:
        text(r["domain"])
        text(r["relativePath"])
        text(None)
        text(None)
        text(None)
        out.write(struct.pack(">HQIIIIIQBB", r["mode"] & 0xFFFF, r["inode"], 501, 501, r["mtime"], r["mtime"],
                              r["mtime"], r["size"], 3, 0))
    return out.getvalue()


def read_mbdb(data):
    """{fileID: (domain, relativePath, flags, (size, mtime))} of a Manifest.mbdb given as bytes."""
    result = {}
    if not data.startswith(b"mbdb"):
        return result
    pos = 6

    def text():
        nonlocal pos
        (length,) = struct.unpack_from(">H", data, pos)
        pos += 2
        if length == 0xFFFF:
            return None
        value = data[pos:pos + length]
        pos += length
        return value
    try:
        while pos < len(data):
            domain, rel = (text() or b"").decode("utf-8"), (text() or b"").decode("utf-8")
            text(), text(), text()
            mode, _inode, _uid, _gid, mtime, _atime, _ctime, size, _prot, props = \
                struct.unpack_from(">HQIIIIIQBB", data, pos)
            pos += struct.calcsize(">HQIIIIIQBB")
            for _ in range(props):
                text(), text()
            kind = mode & 0xF000
            flags = 2 if kind == 0x4000 else (4 if kind == 0xA000 else 1)
            result[file_id(domain, rel)] = (domain, rel, flags, (size, mtime))
    except (struct.error, UnicodeDecodeError):
        pass
    return result


def layout(ch):
    """(manifest name, backup name of a file id): from iOS 10 Manifest.db and UDID/xx/fileid, before
    that Manifest.mbdb and UDID/fileid."""
    version = str(ch.lockdown().get("ProductVersion") or "0")
    try:
        ios10 = int(version.split(".")[0]) >= 10
    except ValueError:
        ios10 = True
    if ios10:
        return "Manifest.db", (lambda udid, fid: "%s/%s/%s" % (udid, fid[:2], fid))
    return "Manifest.mbdb", (lambda udid, fid: "%s/%s" % (udid, fid))


def read_manifest(name, data):
    return read_manifest_db(data) if name == "Manifest.db" else read_mbdb(data)


def manifest_plist(ch, encrypted):
    values = ch.lockdown()
    lockdown = {k: values.get(k) for k in ("BuildVersion", "DeviceName", "ProductType", "ProductVersion",
                                           "SerialNumber", "UniqueDeviceID") if values.get(k) is not None}
    apps = {a["CFBundleIdentifier"]: {"CFBundleIdentifier": a["CFBundleIdentifier"],
                                      "CFBundleVersion": a.get("CFBundleVersion", "")}
            for a in ch.apps() if a.get("ApplicationType") == "User"}
    return plistlib.dumps({"Version": "10.0", "IsEncrypted": encrypted, "Date": datetime.datetime.utcnow(),
                           "WasPasscodeSet": bool(values.get("PasswordProtected")), "Lockdown": lockdown,
                           "Applications": apps, "SystemDomainsVersion": "24.0"}, fmt=plistlib.FMT_XML)


def backup(ch, request):
    udid = request.get("TargetIdentifier") or ch.lockdown().get("UniqueDeviceID")
    options = request.get("Options") or {}
    manifest, backup_name = layout(ch)
    previous = download(ch, [udid + "/Status.plist", udid + "/" + manifest], 0.0)
    old = read_manifest(manifest, previous[udid + "/" + manifest]) if (udid + "/" + manifest) in previous \
        and not options.get("ForceFullBackup") else {}
    records = phone_records(ch)
    total = sum(r["size"] for r in records.values())
    dl(ch, "DLMessageGetFreeDiskSpace", 0.0)
    free = status_response(ch)[3]
    if isinstance(free, int) and free < total:
        return process_result(ch, 105, "Not enough free space on the host for the backup")
    dl(ch, "DLMessageCreateDirectory", udid, 0.0)
    status_response(ch)
    items = []
    for rec in records.values():
        if rec["flags"] != 1:
            continue
        kept = old.get(rec["fileID"])
        if kept is not None and kept[2] == 1 and kept[3] == (rec["size"], rec["mtime"]):
            continue
        items.append((device_path(ch, rec["host"]), backup_name(udid, rec["fileID"]), rec["host"]))
    if items:
        upload(ch, items, 50.0)
    status = plistlib.dumps({"IsFullBackup": not old, "Version": "3.3", "BackupState": "new",
                             "SnapshotState": "finished", "UUID": udid, "Date": datetime.datetime.utcnow()},
                            fmt=plistlib.FMT_XML)
    content = write_manifest_db if manifest == "Manifest.db" else write_mbdb
    upload(ch, [(manifest, udid + "/" + manifest, content(list(records.values()))),
                ("Manifest.plist", udid + "/Manifest.plist", manifest_plist(ch, False)),
                ("Status.plist", udid + "/Status.plist", status)], 99.0)
    gone = [backup_name(udid, fid) for fid, row in old.items() if fid not in records and row[2] == 1]
    if gone:
        dl(ch, "DLMessageRemoveItems", gone, 99.0)
        status_response(ch)
    process_result(ch, 0)


# ---------------------------------------------------------------- restore
def restore(ch, request):
    udid = request.get("SourceIdentifier") or request.get("TargetIdentifier") or ch.lockdown().get("UniqueDeviceID")
    options = request.get("Options") or {}
    current = stored_password(ch)
    if current is not None and options.get("Password") != current:
        return process_result(ch, ERR_WRONG_PASSWORD, "Wrong backup password")
    manifest, backup_name = layout(ch)
    got = download(ch, [udid + "/Manifest.plist", udid + "/" + manifest], 0.0)
    if udid + "/" + manifest not in got:
        return process_result(ch, 2, "The backup has no " + manifest)
    records = read_manifest(manifest, got[udid + "/" + manifest])
    targets = {}
    for fid, (domain, rel, flags, _size_time) in sorted(records.items(), key=lambda x: (x[1][0], x[1][1])):
        root = domain_root(ch, domain)
        if root is None:
            standin.log(ch.name, "restore: no folder for domain %s, %s skipped" % (domain, rel))
            continue
        host = os.path.normpath(os.path.join(root, rel))
        if not host.startswith(root.rstrip("/") + "/"):
            continue
        if flags == 2:
            os.makedirs(host, exist_ok=True)
        elif flags == 1:
            targets[backup_name(udid, fid)] = host
    names = sorted(targets)
    for start in range(0, len(names), 64):
        batch = names[start:start + 64]
        files = download(ch, batch, 100.0 * start / max(len(names), 1))
        for name, data in files.items():
            host = targets[name]
            os.makedirs(os.path.dirname(host), exist_ok=True)
            with open(host, "wb") as f:
                f.write(data)
    process_result(ch, 0)
    if options.get("RestoreShouldReboot"):
        reboot(ch)


def serve(ch):
    if not ch.dl_version_exchange(VERSION_MAJOR, VERSION_MINOR):
        return
    while True:
        message = ch.dl_receive()
        request = message[1] if len(message) > 1 and isinstance(message[1], dict) else {}
        if message[0] != "DLMessageProcessMessage":
            standin.log(ch.name, "message not served by the stand-in: %r" % (message[0],))
            continue
        name = request.get("MessageName")
        if name == "Hello":
            versions = request.get("SupportedProtocolVersions") or []
            if 2.1 in versions or 2.0 in versions:
                dl(ch, "DLMessageProcessMessage", {"MessageName": "Response", "ErrorCode": 0,
                                                   "ProtocolVersion": 2.1 if 2.1 in versions else 2.0})
            else:
                process_result(ch, 1, "No supported protocol version")
        elif name == "Backup":
            backup(ch, request)
        elif name == "Restore":
            restore(ch, request)
        elif name == "ChangePassword":
            change_password(ch, request)
        else:
            standin.log(ch.name, "request not served by the stand-in: %r" % (name,))
            process_result(ch, 1, "Unknown request %s" % (name,))
