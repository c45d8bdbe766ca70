"""Stand-in for the iPhone (there is no device here): the service com.apple.atc (AirTraffic).

Serves what AirTrafficService sends: "RequestAssetMetrics" (params/Dataclasses: the classes to measure,
all when absent) is answered by "AssetMetrics" with the same "Session", counted from the device folder:
  Application  the apps of apps.plist (bundle + data container sizes)
  Book         fs/var/mobile/Media/Books
  Media        fs/var/mobile/Media/iTunes_Control/Music, by file extension: Music (audio),
               Movie (video); the other media kinds are empty
  Photo        CameraRoll: fs/var/mobile/Media/DCIM; Photo (synced): fs/var/mobile/Media/PhotoData/Sync
  Ringtone     fs/var/mobile/Media/iTunes_Control/Ringtones
  VoiceMemo    fs/var/mobile/Media/Recordings (.m4a)
  Logs         fs/var/mobile/Library/Logs
  UserData     fs/var/mobile/Library less Logs (the phone's databases: contacts, messages, ...)
Each entry holds _Count, _PhysicalSize and _PurgeableSize (0 here); the top level holds the totals.
"Pong" (the host's answer to a ping) is taken silently; other commands are logged and not answered.
A "RequestingSync" of the data class "Photo" is served by atc_photo.py (the photo sync), one of the data
class "Media" by atc_media.py (the media library sync: tracks, playlists, ringtones, voice memos).
"""
import atc_media
import atc_photo
import standin

AUDIO = {".mp3", ".m4a", ".m4p", ".aac", ".wav", ".aif", ".aiff"}
VIDEO = {".mp4", ".m4v", ".mov"}
MEDIA_KINDS = ["Audiobook", "Movie", "Music", "MusicVideo", "Podcast", "TVEpisode", "iTunesU", "HomeVideo"]


def metrics(files):
    files = list(files)
    return {"_Count": len(files), "_PhysicalSize": sum(size for _p, size in files), "_PurgeableSize": 0}


def measure(ch, dataclasses):
    media = ch.fs("var/mobile/Media")
    music = media + "/iTunes_Control/Music"
    apps = ch.apps()
    result = {
        "Application": {"_Count": len(apps),
                        "_PhysicalSize": sum(a["StaticDiskUsage"] + a["DynamicDiskUsage"] for a in apps),
                        "_PurgeableSize": 0},
        "Book": metrics(standin.walk_files(media + "/Books")),
        "Media": dict({kind: metrics([]) for kind in MEDIA_KINDS},
                      Music=metrics(standin.walk_files(music, AUDIO)),
                      Movie=metrics(standin.walk_files(music, VIDEO))),
        "Photo": {"CameraRoll": metrics(standin.walk_files(media + "/DCIM")),
                  "Photo": metrics(standin.walk_files(media + "/PhotoData/Sync"))},
        "Ringtone": metrics(standin.walk_files(media + "/iTunes_Control/Ringtones")),
        "VoiceMemo": metrics(standin.walk_files(media + "/Recordings", {".m4a"})),
        "Logs": metrics(standin.walk_files(ch.fs("var/mobile/Library/Logs"))),
        "UserData": metrics((p, n) for p, n in standin.walk_files(ch.fs("var/mobile/Library"))
                            if not p.startswith(ch.fs("var/mobile/Library/Logs") + "/")),
    }
    if dataclasses:
        result = {k: v for k, v in result.items() if k in dataclasses}
    leaves = []
    for value in result.values():
        if "_Count" in value:
            leaves.append(value)
        else:
            leaves.extend(value.values())
    result["_Count"] = sum(m["_Count"] for m in leaves)
    result["_PhysicalSize"] = sum(m["_PhysicalSize"] for m in leaves)
    result["_PurgeableSize"] = 0
    return result


def serve(ch):
    while True:
        message = ch.recv_plist()
        command = message.get("Command") if isinstance(message, dict) else None
        session = message.get("Session", 0) if isinstance(message, dict) else 0
        if command == "RequestAssetMetrics":
            params = message.get("params") or {}
            ch.send_plist({"Command": "AssetMetrics", "params": measure(ch, params.get("Dataclasses")),
                           "Session": session})
        elif command == "RequestingSync" and atc_photo.wants(message):
            atc_photo.sync(ch, message)
        elif command == "RequestingSync" and atc_media.wants(message):
            atc_media.sync(ch, message)
        elif command != "Pong":
            standin.log(ch.name, "command not served by the stand-in: %r" % (command,))
