"""Stand-in for the iPhone (there is no device here): the service com.apple.springboardservices, as
LoadAppThumbnailTask speaks it: {"command": "getIconPNGData", "bundleId": <id>} is answered
{"pngData": <bytes>}, the app's icon <device>/icons/<bundle id>.png (make-sample-device draws one for
every app in apps.plist). An app without an icon file gets empty data, as SpringBoard gives for an
unknown bundle id. Other commands are answered {"Error": "UnknownCommand"}.
"""
import os

import standin


def serve(ch):
    while True:
        request = ch.recv_plist()
        command = request.get("command") if isinstance(request, dict) else None
        if command != "getIconPNGData":
            standin.log(ch.name, "request not served by the stand-in: %r" % (command,))
            ch.send_plist({"Error": "UnknownCommand"})
            continue
        bundle_id = request.get("bundleId") or ""
        path = ch.path("icons", os.path.basename(bundle_id) + ".png")
        data = b""
        if bundle_id and os.path.isfile(path):
            with open(path, "rb") as f:
                data = f.read()
        ch.send_plist({"pngData": data})
