#!/usr/bin/env python3
"""Stand-in for the vendor's web server: the licence server, which always refuses, and the
update server. Usage: vendor_server.py PORT [LATEST_VERSION]; it listens on 127.0.0.1 and prints
each request's path and the decrypted parameters it received."""
import base64, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs

KEY = b"ScreenCameraHttpParams"  # the key of ClassEncryptHttpParams
LICENSE_PARAMS = ("1F821EED-18A7-476E-978B-661CFD0D6D5F", "7E598CC5-898E-48F0-8B36-F057BCC973D4",
                  "C5AD03DB-B739-43AA-943F-C0F9B2AB9732")  # product id, token (sHF), download date
UPDATE_PARAMS = ("6FD04FE0-E784-45F4-8CC9-64907E0F72A6", "69DE6F84-BE64-4189-A2C2-004A9D477178")  # product id, version
LATEST = sys.argv[2] if len(sys.argv) > 2 else "1.1.0"


def decrypt(value):
    """The inverse of EnCrypt: Base64, then XOR with the key, then UTF-8 (the query is already unescaped)."""
    data = base64.b64decode(value, validate=True)
    return bytes(b ^ KEY[i % len(KEY)] for i, b in enumerate(data)).decode("utf-8")


def version(text):
    return [int(n) for n in text.split(".")]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        licence = url.path == "/license-update.asp"
        if not licence and url.path != "/pcw-verify-update.asp":
            return self.answer(404, "")
        query = parse_qs(url.query, keep_blank_values=True)
        try:
            values = [decrypt(query[name][0]) for name in (LICENSE_PARAMS if licence else UPDATE_PARAMS)]
        except (KeyError, ValueError):  # a parameter missing or not decrypting
            values = None
        print(url.path, values, flush=True)
        if licence:  # always refuses: "0;" (error) or "2;" (update year over), never "1;" or "3;"
            self.answer(200, "L=0;" if values is None or values[1] == "" else "L=2;")
        elif values is None:
            self.answer(400, "")
        else:
            self.answer(200, "UPDATE=0;" if version(values[1]) < version(LATEST) else "UPDATE=1;")

    def answer(self, status, text):
        body = text.encode()
        self.send_response(status)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
