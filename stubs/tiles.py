#!/usr/bin/env python3
"""Stand-in for a map tile server (tile.openstreetmap.org) for NeoLocationPicker's TileUrlTemplate, for
the example and browser checks on a machine without outside network: GET /{z}/{x}/{y}.png answers the
same plain 256x256 PNG tile for every z/x/y.
Usage: python3 stubs/tiles.py [port]   (default 5188, listens on 127.0.0.1)"""
import struct, sys, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def png(width, height, rgb):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\x00" + bytes(rgb) * width for _ in range(height))
    header = struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


TILE = png(256, 256, (232, 236, 228))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if not self.path.split("?")[0].endswith(".png"):
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", "image/png")
        self.send_header("Content-Length", str(len(TILE)))
        self.send_header("Cache-Control", "max-age=3600")
        self.end_headers()
        self.wfile.write(TILE)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5188
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
