"""Stand-in for the iPhone (there is no device here): the service com.apple.mobilesync.

Serves the DeviceLink part MobileSyncService uses: the version exchange (device offers 100.0, the host
answers DLVersionsOk, the device reports DLMessageDeviceReady) and DLMessageDisconnect. The sync
sessions of each data class (contacts, calendars, ...) come with their issues.
"""
import standin

VERSION_MAJOR = 100
VERSION_MINOR = 0


def serve(ch):
    if not ch.dl_version_exchange(VERSION_MAJOR, VERSION_MINOR):
        return
    while True:
        message = ch.dl_receive()
        standin.log(ch.name, "message not served by the stand-in: %r" % (message[0],))
        return
