"""Stand-in for the iPhone (there is no device here): the service com.apple.mobile.house_arrest, as
HouseArrestService speaks it: {"Command": "VendContainer" | "VendDocuments", "Identifier": <bundle id>}
is answered {"Status": "Complete"} and AFC on this connection then works on the app's data container
(its "Container" in the device folder's apps.plist, under fs/), "/Documents/..." and "/Library/...";
VendDocuments needs UIFileSharingEnabled. An app not installed (or without a container) is answered
{"Error": "ApplicationLookupFailed"}, one that shares no documents {"Error": "InstallationLookupFailed"}.
"""
import os

import standin


def serve(ch):
    vended = False
    while True:
        request = ch.recv_plist()
        command = request.get("Command") if isinstance(request, dict) else None
        if command not in ("VendContainer", "VendDocuments") or vended:
            standin.log(ch.name, "request not served by the stand-in: %r" % (command,))
            ch.send_plist({"Error": "UnknownCommand"})
            continue
        app_id = request.get("Identifier")
        app = next((a for a in ch.apps() if a.get("CFBundleIdentifier") == app_id), None)
        if app is None or not app.get("Container") or not os.path.isdir(ch.fs(app["Container"])):
            ch.send_plist({"Error": "ApplicationLookupFailed"})
            continue
        if command == "VendDocuments" and not app.get("UIFileSharingEnabled"):
            ch.send_plist({"Error": "InstallationLookupFailed"})
            continue
        ch.set_afc_root(ch.fs(app["Container"]))
        ch.send_plist({"Status": "Complete"})
        vended = True
