"""Stand-in for the iPhone (there is no device here): what every service of the stand-in device shares.

A service started through AMDeviceSecureStartService runs as `python3 serve.py NAME DEVICE_FOLDER
[OPTIONS_XML]` with its end of a connected socket on fd 3 (see serve.py). Channel speaks the lockdown
service framing the C# Service class uses: a 4-byte big-endian length, then a plist (binary when this
side writes it; XML or binary accepted when reading). DeviceLink services (mobilesync, the backup
service) exchange arrays ["DLMessage...", ...] on top of it.
"""
import os
import plistlib
import socket
import struct
import sys


class Closed(Exception):
    """The host closed the connection (or the device was unplugged)."""


class Channel:
    def __init__(self, sock, name, device, options=None, afc_fd=None):
        self.sock = sock
        self.name = name
        self.device = device          # the device folder
        self.options = options or {}  # the options dictionary given to the secure start, if any
        self.afc_fd = afc_fd

    # ---- raw bytes ----
    def recv_exact(self, n):
        parts = []
        while n > 0:
            chunk = self.sock.recv(min(n, 1 << 16))
            if not chunk:
                raise Closed()
            parts.append(chunk)
            n -= len(chunk)
        return b"".join(parts)

    def send_raw(self, data):
        self.sock.sendall(data)

    # ---- framing: 4-byte big-endian length + payload ----
    def recv_packet(self):
        (length,) = struct.unpack(">I", self.recv_exact(4))
        return self.recv_exact(length)

    def send_packet(self, payload):
        self.sock.sendall(struct.pack(">I", len(payload)) + payload)

    def recv_plist(self):
        return plistlib.loads(self.recv_packet())

    def send_plist(self, value, binary=True):
        fmt = plistlib.FMT_BINARY if binary else plistlib.FMT_XML
        self.send_packet(plistlib.dumps(value, fmt=fmt, sort_keys=False))

    # ---- DeviceLink ----
    def dl_version_exchange(self, major, minor):
        """Device side of the DeviceLink handshake: offer the version, expect DLVersionsOk, then
        report DLMessageDeviceReady. Returns False when the host refuses."""
        self.send_plist(["DLMessageVersionExchange", major, minor])
        answer = self.recv_plist()
        if not (isinstance(answer, list) and len(answer) >= 2
                and answer[0] == "DLMessageVersionExchange" and answer[1] == "DLVersionsOk"):
            log(self.name, "version exchange refused: %r" % (answer,))
            return False
        self.send_plist(["DLMessageDeviceReady"])
        return True

    def dl_receive(self):
        """The next DeviceLink message as a list; raises Closed on DLMessageDisconnect."""
        message = self.recv_plist()
        if not isinstance(message, list) or not message:
            raise ValueError("not a DeviceLink message: %r" % (message,))
        if message[0] == "DLMessageDisconnect":
            raise Closed()
        return message

    # ---- the device folder ----
    def path(self, *parts):
        return os.path.join(self.device, *parts)

    def fs(self, device_path=""):
        """The host path of a path on the phone (fs/ is the phone's root; /private/var is /var)."""
        path = device_path.lstrip("/")
        if path == "private/var" or path.startswith("private/var/"):
            path = path[len("private/"):]
        return os.path.join(self.device, "fs", path)

    def lockdown(self):
        with open(self.path("lockdown.plist"), "rb") as f:
            return plistlib.load(f)

    # ---- installed apps: <device>/apps.plist, an array of attribute dictionaries ----
    def apps(self):
        """The installed apps (installation_proxy attributes), sizes measured on the folder:
        StaticDiskUsage = the .app bundle ("Path"), DynamicDiskUsage = the data container."""
        path = self.path("apps.plist")
        if not os.path.exists(path):
            return []
        with open(path, "rb") as f:
            apps = plistlib.load(f)
        for app in apps:
            app["StaticDiskUsage"] = folder_size(self.fs(app.get("Path", "")))
            app["DynamicDiskUsage"] = folder_size(self.fs(app.get("Container", ""))) if app.get("Container") else 0
        return apps

    def save_apps(self, apps):
        kept = []
        for app in apps:
            app = dict(app)
            app.pop("StaticDiskUsage", None)
            app.pop("DynamicDiskUsage", None)
            kept.append(app)
        with open(self.path("apps.plist"), "wb") as f:
            plistlib.dump(kept, f, fmt=plistlib.FMT_XML)

    def set_afc_root(self, folder):
        """Makes AFCConnectionOpen on this service work on `folder` (house_arrest and the like)."""
        if self.afc_fd is None:
            raise RuntimeError("no AFC channel")
        os.write(self.afc_fd, (os.path.abspath(folder) + "\n").encode())


def walk_files(folder, extensions=None):
    """(path, size) of every file under folder (none when it is missing), optionally only those
    whose extension (lower case, with the dot) is in extensions."""
    for top, _dirs, names in os.walk(folder):
        for name in sorted(names):
            path = os.path.join(top, name)
            if extensions is not None and os.path.splitext(name)[1].lower() not in extensions:
                continue
            if os.path.isfile(path) and not os.path.islink(path):
                yield path, os.path.getsize(path)


def folder_size(folder):
    """Bytes of the files under folder (0 when it is missing)."""
    return sum(size for _path, size in walk_files(folder)) if os.path.isdir(folder) else 0


def log(name, text):
    sys.stderr.write("iosstandin service %s: %s\n" % (name, text))
    sys.stderr.flush()
