"""Stand-in for the iPhone (there is no device here): the service com.apple.dt.simulatelocation, as
LocationTask / SimulateLocationService send it: raw bytes, no plist framing. A 4-byte big-endian
command follows: 0 = set, then two strings each as a 4-byte big-endian length and UTF-8 text; the
device takes the first as the latitude and the second as the longitude. 1 = stop simulating.
The device answers nothing. What it receives is kept in <device>/simulated_location.plist:
{"Latitude": first, "Longitude": second, "Received": [every command, in order, as
{"Command": n, "Values": [strings]}]}; a stop removes Latitude/Longitude. The host closes the
connection after one command.
"""
import os
import plistlib
import struct

import standin

CMD_SET, CMD_STOP = 0, 1


def read_string(ch):
    (length,) = struct.unpack(">I", ch.recv_exact(4))
    return ch.recv_exact(length).decode("utf-8", "replace")


def record(ch, command, values):
    path = ch.path("simulated_location.plist")
    state = {}
    if os.path.exists(path):
        with open(path, "rb") as f:
            state = plistlib.load(f)
    state.setdefault("Received", []).append({"Command": command, "Values": values})
    if command == CMD_SET:
        state["Latitude"], state["Longitude"] = values[0], values[1]
    else:
        state.pop("Latitude", None)
        state.pop("Longitude", None)
    with open(path + ".tmp", "wb") as f:
        plistlib.dump(state, f, fmt=plistlib.FMT_XML)
    os.replace(path + ".tmp", path)


def serve(ch):
    while True:
        (command,) = struct.unpack(">I", ch.recv_exact(4))
        if command == CMD_SET:
            values = [read_string(ch), read_string(ch)]
        elif command == CMD_STOP:
            values = []
        else:
            standin.log(ch.name, "command not served by the stand-in: %r" % (command,))
            return
        record(ch, command, values)
