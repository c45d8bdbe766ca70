"""Stand-in for the iPhone (there is no device here): the service com.apple.mobile.installation_proxy, as
InstallationProxyService speaks it: one plist request {"Command", ..., "ClientOptions"} at a time, answered
with plists until one carries "Status" = "Complete" or an "Error".

Served from the device folder's apps.plist (the installed apps, see standin.Channel.apps):
  Browse     ClientOptions/ApplicationType ("User", "System", "Any"): the apps in "CurrentList" pages,
             then Complete
  Lookup     ClientOptions/BundleIDs (+ ApplicationType): {"LookupResult": {id: attributes}, Complete}
  Install    PackagePath (an .ipa under the AFC root, fs/var/mobile/Media): unzips Payload/<X>.app into
             fs/var/containers/Bundle/Application/<new UUID>/, makes its data container under
             fs/var/mobile/Containers/Data/Application/<new UUID>/ and lists it (a reinstall keeps the
             data container); progress in PercentComplete. The app's icon, as SpringBoard shows it
             (icons/<bundle id>.png): the largest of the bundle's icon files its Info.plist names
             (CFBundleIcons' primary icon, CFBundleIconFiles, CFBundleIconFile; "AppIcon60x60" names
             AppIcon60x60@2x.png too), else the package's iTunesArtwork; a PNG Xcode stored "crushed"
             (CgBI) is given back plain. None of them: no icon.
  Uninstall  ApplicationIdentifier: removes the bundle, the container and the entry
  Archive    ApplicationIdentifier: zips the app bundle to fs/var/mobile/Media/ApplicationArchives/<id>.zip
Errors: ApplicationLookupFailed (no such app), PackageExtractionFailed / PackageInspectionFailed (a bad .ipa).
"""
import os
import plistlib
import re
import shutil
import struct
import uuid
import zipfile
import zlib

import standin

PAGE = 20


def error(ch, name, description):
    ch.send_plist({"Error": name, "ErrorDescription": description, "Status": "Complete"})


def of_type(apps, kind):
    return [a for a in apps if kind in (None, "Any") or a.get("ApplicationType", "User") == kind]


def browse(ch, options):
    apps = of_type(ch.apps(), options.get("ApplicationType"))
    for start in range(0, len(apps), PAGE):
        page = apps[start:start + PAGE]
        ch.send_plist({"Status": "BrowsingApplications", "CurrentIndex": start, "CurrentAmount": len(page),
                       "Total": len(apps), "CurrentList": page})
    ch.send_plist({"Status": "Complete"})


def lookup(ch, options):
    wanted = options.get("BundleIDs")
    apps = of_type(ch.apps(), options.get("ApplicationType"))
    result = {a["CFBundleIdentifier"]: a for a in apps if wanted is None or a["CFBundleIdentifier"] in wanted}
    ch.send_plist({"LookupResult": result, "Status": "Complete"})


def progress(ch, status, percent):
    ch.send_plist({"Status": status, "PercentComplete": percent})


def plain_png(data):
    """A crushed PNG (a CgBI chunk first, IDAT as raw deflate, pixels in BGRA order) as a plain one: the
    blue and red bytes swapped back in every filtered row (PNG filters work byte by byte on each colour
    alike, so the swap holds for them) and IDAT deflated with its zlib header; the colours stay as stored.
    Others stay as they are."""
    if data[12:16] != b"CgBI":
        return data
    chunks, pos = [], 8
    while pos + 8 <= len(data):
        length, kind = struct.unpack(">I4s", data[pos:pos + 8])
        chunks.append((kind, data[pos + 8:pos + 8 + length]))
        pos += 12 + length
    header = dict(chunks)[b"IHDR"]
    width, height = struct.unpack(">II", header[:8])
    rows = bytearray(zlib.decompress(b"".join(body for kind, body in chunks if kind == b"IDAT"), -15))
    for row in range(height):
        start = row * (width * 4 + 1) + 1
        rows[start:start + width * 4:4], rows[start + 2:start + width * 4:4] = \
            rows[start + 2:start + width * 4:4], rows[start:start + width * 4:4]
    out = b"\x89PNG\r\n\x1a\n"
    for kind, body in [(b"IHDR", header), (b"IDAT", zlib.compress(bytes(rows)))] + \
            [(kind, body) for kind, body in chunks if kind not in (b"CgBI", b"IHDR", b"IDAT")]:
        out += struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body) & 0xFFFFFFFF)
    return out


def draw_icon(ch, ipa, bundle_dir, info, app_id):
    """icons/<app id>.png from the package (see the top of this file); removed when it has none."""
    primary = (info.get("CFBundleIcons") or {}).get("CFBundlePrimaryIcon") or {}
    names = list(primary.get("CFBundleIconFiles") or []) + list(info.get("CFBundleIconFiles") or []) + \
        [info.get("CFBundleIconFile") or ""]
    icons = [n for n in ipa.namelist() for name in names if name and re.fullmatch(
        re.escape(bundle_dir + re.sub(r"\.png$", "", name)) + r"(@\dx)?(~iphone|~ipad)?(\.png)?", n)]
    icons = icons or [n for n in ipa.namelist() if n in ("iTunesArtwork", "iTunesArtwork@2x")]
    path = ch.path("icons", app_id + ".png")
    if not icons:
        if os.path.exists(path):
            os.remove(path)
        return
    os.makedirs(ch.path("icons"), exist_ok=True)
    with open(path, "wb") as f:
        f.write(plain_png(ipa.read(max(icons, key=lambda n: ipa.getinfo(n).file_size))))


def install(ch, package_path):
    package = os.path.join(ch.fs("var/mobile/Media"), (package_path or "").lstrip("/"))
    if not os.path.isfile(package):
        return error(ch, "PackageInspectionFailed", "No package at %s" % (package_path,))
    progress(ch, "CreatingStagingDirectory", 5)
    try:
        with zipfile.ZipFile(package) as ipa:
            names = ipa.namelist()
            infos = [n for n in names if n.startswith("Payload/") and n.count("/") == 2 and n.endswith(".app/Info.plist")]
            if not infos:
                return error(ch, "PackageInspectionFailed", "The package has no Payload/<app>.app/Info.plist")
            bundle_dir = infos[0][:-len("Info.plist")]
            info = plistlib.loads(ipa.read(infos[0]))
            app_id = info.get("CFBundleIdentifier")
            if not app_id:
                return error(ch, "PackageInspectionFailed", "Info.plist names no CFBundleIdentifier")
            progress(ch, "ExtractingPackage", 20)
            apps = ch.apps()
            previous = next((a for a in apps if a["CFBundleIdentifier"] == app_id), None)
            bundle_parent = "/var/containers/Bundle/Application/%s" % str(uuid.uuid4()).upper()
            bundle = bundle_parent + "/" + bundle_dir[len("Payload/"):].rstrip("/")
            for name in names:
                if not name.startswith(bundle_dir) or name.endswith("/"):
                    continue
                target = os.path.join(ch.fs(bundle_parent), name[len("Payload/"):])
                os.makedirs(os.path.dirname(target), exist_ok=True)
                with ipa.open(name) as src, open(target, "wb") as dst:
                    shutil.copyfileobj(src, dst)
            draw_icon(ch, ipa, bundle_dir, info, app_id)
    except zipfile.BadZipFile:
        return error(ch, "PackageExtractionFailed", "The package is not a zip archive")
    progress(ch, "InstallingApplication", 60)
    container = previous.get("Container") if previous else None
    if previous:
        shutil.rmtree(os.path.dirname(ch.fs(previous["Path"])), ignore_errors=True)
        apps.remove(previous)
    if not container:
        container = "/private/var/mobile/Containers/Data/Application/%s" % str(uuid.uuid4()).upper()
        for sub in ("Documents", "Library/Preferences", "tmp"):
            os.makedirs(os.path.join(ch.fs(container), sub), exist_ok=True)
    entry = {k: v for k, v in info.items() if isinstance(v, (str, int, bool))}
    entry.update({"ApplicationType": "User", "Path": bundle, "Container": container})
    apps.append(entry)
    ch.save_apps(apps)
    progress(ch, "GeneratingApplicationMap", 90)
    ch.send_plist({"Status": "Complete"})


def find(ch, app_id):
    apps = ch.apps()
    return apps, next((a for a in apps if a["CFBundleIdentifier"] == app_id), None)


def uninstall(ch, app_id):
    apps, app = find(ch, app_id)
    if app is None:
        return error(ch, "ApplicationLookupFailed", "No app %s" % (app_id,))
    progress(ch, "RemovingApplication", 50)
    if app.get("ApplicationType") == "User":
        shutil.rmtree(os.path.dirname(ch.fs(app["Path"])), ignore_errors=True)
    else:
        shutil.rmtree(ch.fs(app["Path"]), ignore_errors=True)
    if app.get("Container"):
        shutil.rmtree(ch.fs(app["Container"]), ignore_errors=True)
    apps.remove(app)
    ch.save_apps(apps)
    ch.send_plist({"Status": "Complete"})


def archive(ch, app_id):
    _apps, app = find(ch, app_id)
    if app is None:
        return error(ch, "ApplicationLookupFailed", "No app %s" % (app_id,))
    bundle = ch.fs(app["Path"])
    out_dir = ch.fs("var/mobile/Media/ApplicationArchives")
    os.makedirs(out_dir, exist_ok=True)
    progress(ch, "ArchivingApplication", 30)
    with zipfile.ZipFile(os.path.join(out_dir, app_id + ".zip"), "w", zipfile.ZIP_DEFLATED) as z:
        for path, _size in standin.walk_files(bundle):
            z.write(path, "Payload/%s/%s" % (os.path.basename(bundle), os.path.relpath(path, bundle)))
    ch.send_plist({"Status": "Complete"})


def serve(ch):
    while True:
        request = ch.recv_plist()
        command = request.get("Command") if isinstance(request, dict) else None
        options = request.get("ClientOptions") or {}
        if command == "Browse":
            browse(ch, options)
        elif command == "Lookup":
            lookup(ch, options)
        elif command == "Install":
            install(ch, request.get("PackagePath"))
        elif command == "Uninstall":
            uninstall(ch, request.get("ApplicationIdentifier"))
        elif command == "Archive":
            archive(ch, request.get("ApplicationIdentifier"))
        else:
            standin.log(ch.name, "command not served by the stand-in: %r" % (command,))
            error(ch, "UnknownCommand", "Command %r not served" % (command,))
