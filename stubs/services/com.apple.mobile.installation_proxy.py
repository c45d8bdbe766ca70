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
             data container); progress in PercentComplete
  Uninstall  ApplicationIdentifier: removes the bundle, the container and the entry
  Archive    ApplicationIdentifier: zips the app bundle to fs/var/mobile/Media/ApplicationArchives/<id>.zip
Errors: ApplicationLookupFailed (no such app), PackageExtractionFailed / PackageInspectionFailed (a bad .ipa).
"""
import os
import plistlib
import shutil
import uuid
import zipfile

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
