"""Stand-in for the iPhone (there is no device here): the pictures of the sample device's photo library,
drawn by make-sample-device (no binaries are shipped). `python3 photos.py DEVICE_FOLDER` writes under
DEVICE_FOLDER/fs/var/mobile/Media:
  PhotoData/Sync/100SYNCD/IMG_0004.PNG   a synced photo (16x16 PNG)
  DCIM/101APPLE/IMG_0005.HEIC            a camera photo in HEIF (16x16, encoded with libheif when the
                                         machine has it; without libheif the file holds its name only)
  DCIM/101APPLE/IMG_0006.PNG             a camera photo with the same picture as IMG_0002.PNG (png.txt
                                         draws that one first): the two are similar photos
  PhotoData/Thumbnails/4031.ithmb        the 120x120 thumbnails (RGB555 blocks + 28 bytes) of the
                                         thumbnail indexes 0-2 (IMG_0001..IMG_0003)
  PhotoData/Thumbnails/158x158.ithmb     the 150x150 thumbnails with inset and border (format 3141: block
                                         160x158, the picture at the top left, the inset white, the border
                                         black) of the same indexes
  PhotoData/Thumbnails/V2/<photo path>/5005.JPG  the JPEG thumbnails (8x8 grey) of IMG_0004 and
                                         IMG_0005, whose indexes the .ithmb files don't hold
Photos.sqlite (sql/Photos.sql) names these files; the colour of a picture comes from its name.
"""
import ctypes
import hashlib
import os
import struct
import sys
import zlib


def colour(name):
    return tuple(hashlib.sha1(name.encode()).digest()[:3])


def png(width, height, rgb):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)
    rows = b"".join(b"\x00" + bytes(rgb) * width for _ in range(height))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


def jpeg(width, height, grey):
    """A baseline greyscale JPEG of one flat grey: every 8x8 block has its DC value only."""
    def segment(marker, data):
        return struct.pack(">BBH", 0xFF, marker, len(data) + 2) + data
    dc = 8 * (grey - 128)
    cat = abs(dc).bit_length()
    dc_symbols = [0] if cat == 0 else [0, cat]
    dqt = segment(0xDB, b"\x00" + b"\x01" * 64)
    sof = segment(0xC0, struct.pack(">BHHB", 8, height, width, 1) + b"\x01\x11\x00")
    # Canonical Huffman codes: one DC category (grey 128) gets "0", two get "00" (category 0) and "01".
    counts = [0] * 16
    counts[len(dc_symbols) - 1] = len(dc_symbols)
    dht_dc = segment(0xC4, b"\x00" + bytes(counts) + bytes(dc_symbols))
    dc_code = {0: "0"} if len(dc_symbols) == 1 else {0: "00", cat: "01"}
    dht_ac = segment(0xC4, b"\x10" + bytes([1] + [0] * 15) + b"\x00")  # EOB only, code "0"
    sos = segment(0xDA, b"\x01\x01\x00\x00\x3f\x00")
    bits = ""
    blocks = ((width + 7) // 8) * ((height + 7) // 8)
    for i in range(blocks):
        diff = dc if i == 0 else 0
        c = abs(diff).bit_length()
        bits += dc_code[c]
        if c:
            bits += format(diff if diff > 0 else diff + (1 << c) - 1, "0%db" % c)
        bits += "0"  # EOB
    bits += "1" * (-len(bits) % 8)
    data = bytearray()
    for i in range(0, len(bits), 8):
        byte = int(bits[i:i + 8], 2)
        data.append(byte)
        if byte == 0xFF:
            data.append(0)
    return b"\xFF\xD8" + dqt + sof + dht_dc + dht_ac + sos + bytes(data) + b"\xFF\xD9"


def heic(width, height, rgb):
    """A HEIF image of one colour, encoded by libheif (HEVC); None when the machine has no libheif."""
    try:
        lib = ctypes.CDLL("libheif.so.1")
    except OSError:
        return None

    class Error(ctypes.Structure):
        _fields_ = [("code", ctypes.c_int), ("subcode", ctypes.c_int), ("message", ctypes.c_char_p)]

    for name in ("heif_context_get_encoder_for_format", "heif_image_create", "heif_image_add_plane",
                 "heif_context_encode_image", "heif_context_write_to_file"):
        getattr(lib, name).restype = Error
    lib.heif_context_alloc.restype = ctypes.c_void_p
    lib.heif_image_get_plane.restype = ctypes.c_void_p
    context = ctypes.c_void_p(lib.heif_context_alloc())
    encoder, image = ctypes.c_void_p(), ctypes.c_void_p()
    # heif_compression_HEVC = 1, heif_colorspace_RGB = 1, heif_chroma_interleaved_RGBA = 11,
    # heif_channel_interleaved = 10
    if (lib.heif_context_get_encoder_for_format(context, 1, ctypes.byref(encoder)).code
            or lib.heif_image_create(width, height, 1, 11, ctypes.byref(image)).code
            or lib.heif_image_add_plane(image, 10, width, height, 8).code):
        return None
    stride = ctypes.c_int()
    plane = lib.heif_image_get_plane(image, 10, ctypes.byref(stride))
    pixels = (ctypes.c_ubyte * (stride.value * height)).from_address(plane)
    for y in range(height):
        for x in range(width):
            pixels[y * stride.value + x * 4:y * stride.value + x * 4 + 4] = list(rgb) + [255]
    path = ("/tmp/photos-%d.heic" % os.getpid()).encode()
    if (lib.heif_context_encode_image(context, image, encoder, None, None).code
            or lib.heif_context_write_to_file(context, path).code):
        return None
    with open(path, "rb") as f:
        data = f.read()
    os.remove(path)
    return data


def rgb555(rgb):
    r, g, b = rgb
    return struct.pack("<H", ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3))


def ithmb(names, width, height, block_width, block_height, inset_right, inset_bottom, stuff=28):
    """One block a name: the picture width x height at the top left, then the inset (white), then
    the border (black), in RGB555, followed by `stuff` zero bytes."""
    out = bytearray()
    white, black = rgb555((255, 255, 255)), rgb555((0, 0, 0))
    for name in names:
        picture = rgb555(colour(name))
        for y in range(block_height):
            for x in range(block_width):
                if x < width and y < height:
                    out += picture
                elif x < width + inset_right and y < height + inset_bottom:
                    out += white
                else:
                    out += black
        out += b"\x00" * stuff
    return bytes(out)


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def main(device):
    media = os.path.join(device, "fs", "var", "mobile", "Media")
    write(os.path.join(media, "PhotoData/Sync/100SYNCD/IMG_0004.PNG"), png(16, 16, colour("IMG_0004.PNG")))
    write(os.path.join(media, "DCIM/101APPLE/IMG_0005.HEIC"),
          heic(16, 16, colour("IMG_0005.HEIC")) or b"IMG_0005.HEIC")
    with open(os.path.join(media, "DCIM/100APPLE/IMG_0002.PNG"), "rb") as f:
        write(os.path.join(media, "DCIM/101APPLE/IMG_0006.PNG"), f.read())
    indexed = ["DCIM/100APPLE/IMG_0001.TXT", "DCIM/100APPLE/IMG_0002.PNG", "DCIM/100APPLE/IMG_0003.PNG"]
    write(os.path.join(media, "PhotoData/Thumbnails/4031.ithmb"), ithmb(indexed, 120, 120, 120, 120, 0, 0))
    write(os.path.join(media, "PhotoData/Thumbnails/158x158.ithmb"), ithmb(indexed, 150, 150, 160, 158, 8, 8))
    for path in ("PhotoData/Sync/100SYNCD/IMG_0004.PNG", "DCIM/101APPLE/IMG_0005.HEIC"):
        write(os.path.join(media, "PhotoData/Thumbnails/V2", path, "5005.JPG"), jpeg(8, 8, colour(path)[0]))


if __name__ == "__main__":
    main(sys.argv[1])
