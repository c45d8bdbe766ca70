"""Stand-in for the iPhone (there is no device here): the media library files of the sample device,
drawn by make-sample-device (no binaries are shipped). `python3 media.py DEVICE_FOLDER` writes under
DEVICE_FOLDER/fs/var/mobile/Media:
  iTunes_Control/Music/F00/AAAA.wav .. AAAC.wav  the songs of MediaLibrary.sqlitedb (sql/MediaLibrary.sql):
                                        one second of a tone each (8 kHz, 8-bit mono WAV, 8044 bytes)
  iTunes_Control/Music/F00/AAAD.m4b, F01/BBBA.m4v, BBBB.mov, BBBC.mp4
                                        the audiobook and the videos: 60 bytes of text naming them
                                        (nothing on the phone's side reads them)
  iTunes_Control/iTunes/iTunesPrefs     the library's preferences (104 bytes: "frpd", then zeros); the
                                        host syncs nothing while it is missing or empty
  iTunes_Control/iTunes/Ringtones.plist the synced ringtones (binary plist, "Ringtones": file name ->
                                        GUID, Name, PID, Total Time (ms), Protected Content): RTAA.m4r
                                        "Chime", RTAB.m4r "Bells", and RTZZ.m4r "Gone", whose file is missing
  iTunes_Control/Ringtones/RTAA.m4r, RTAB.m4r  their sound (half a second of a tone, WAV data)
  Recordings/20190601 101010.m4a, 20190602 090000.m4a  the voice memos of CloudRecordings.db
                                        (sql/CloudRecordings.sql): 60 bytes of text each
"""
import math
import os
import plistlib
import struct
import sys

RINGTONES = {
    "RTAA.m4r": {"GUID": "5a1e2b3c4d5e6f70", "Name": "Chime", "PID": 6510010001, "Total Time": 500},
    "RTAB.m4r": {"GUID": "5a1e2b3c4d5e6f71", "Name": "Bells", "PID": 6510010002, "Total Time": 500},
    "RTZZ.m4r": {"GUID": "5a1e2b3c4d5e6f7f", "Name": "Gone", "PID": 6510010009, "Total Time": 500},
}


def wav(seconds, frequency):
    """8 kHz, 8-bit mono PCM of a sine tone."""
    rate = 8000
    frames = bytes(int(128 + 100 * math.sin(2 * math.pi * frequency * i / rate)) for i in range(int(rate * seconds)))
    fmt = struct.pack("<HHIIHH", 1, 1, rate, rate, 1, 8)
    body = b"WAVE" + b"fmt " + struct.pack("<I", len(fmt)) + fmt + b"data" + struct.pack("<I", len(frames)) + frames
    return b"RIFF" + struct.pack("<I", len(body)) + body


def text(name):
    return ("stand-in media file %s\n" % name).encode().ljust(59, b".") + b"\n"


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as out:
        out.write(data)


def main(device):
    media = os.path.join(device, "fs", "var", "mobile", "Media")
    music = os.path.join(media, "iTunes_Control", "Music")
    for name, frequency in (("AAAA.wav", 440), ("AAAB.wav", 523), ("AAAC.wav", 659)):
        write(os.path.join(music, "F00", name), wav(1, frequency))
    write(os.path.join(music, "F00", "AAAD.m4b"), text("AAAD.m4b"))
    for name in ("BBBA.m4v", "BBBB.mov", "BBBC.mp4"):
        write(os.path.join(music, "F01", name), text(name))
    itunes = os.path.join(media, "iTunes_Control", "iTunes")
    write(os.path.join(itunes, "iTunesPrefs"), b"frpd" + bytes(100))
    tones = {name: dict(entry, **{"Protected Content": False}) for name, entry in RINGTONES.items()}
    write(os.path.join(itunes, "Ringtones.plist"), plistlib.dumps({"Ringtones": tones}, fmt=plistlib.FMT_BINARY))
    for name, frequency in (("RTAA.m4r", 880), ("RTAB.m4r", 988)):
        write(os.path.join(media, "iTunes_Control", "Ringtones", name), wav(0.5, frequency))
    for name in ("20190601 101010.m4a", "20190602 090000.m4a"):
        write(os.path.join(media, "Recordings", name), text(name))


if __name__ == "__main__":
    main(sys.argv[1])
