#!/usr/bin/env python3
"""Stand-in for the upload service that the crash reporter asks for pre-signed upload URLs.

Usage: upload_service.py PORT STORAGE_FOLDER

POST {"ClientId", "ProductId", "FileName"} to any path answers {"Url"}: a URL on this server for one
upload, valid for 15 minutes and signed with HMAC-SHA256 under a secret made at start. PUT to that
URL stores the body as STORAGE_FOLDER/<ClientId>/<FileName>.
"""
import hashlib
import hmac
import json
import os
import secrets
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

SECRET = secrets.token_bytes(32)
LIFETIME_SECONDS = 15 * 60
uploads = {}


def sign(key, expires):
    return hmac.new(SECRET, f"{key}:{expires}".encode(), hashlib.sha256).hexdigest()


class Handler(BaseHTTPRequestHandler):
    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def answer(self, status, body=b""):
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        try:
            request = json.loads(self.body())
        except ValueError:
            request = None
        fields = [request.get(name) if isinstance(request, dict) else None
                  for name in ("ClientId", "ProductId", "FileName")]
        if not all(isinstance(field, str) and field for field in fields):
            return self.answer(400)
        key = secrets.token_hex(16)
        expires = int(time.time()) + LIFETIME_SECONDS
        uploads[key] = (fields[0], fields[2])
        url = f"http://{self.headers['Host']}/uploads/{key}?expires={expires}&signature={sign(key, expires)}"
        self.answer(200, json.dumps({"Url": url}).encode())

    def do_PUT(self):
        parts = urlsplit(self.path)
        query = parse_qs(parts.query)
        key = parts.path.rsplit("/", 1)[-1]
        expires = query.get("expires", [""])[0]
        signature = query.get("signature", [""])[0]
        if (key not in uploads or not expires.isdigit() or int(expires) < time.time()
                or not hmac.compare_digest(sign(key, int(expires)), signature)):
            return self.answer(403)
        client_id, file_name = uploads.pop(key)
        folder = os.path.join(STORAGE, client_id)
        os.makedirs(folder, exist_ok=True)
        with open(os.path.join(folder, file_name), "wb") as stored:
            stored.write(self.body())
        self.answer(200)


if __name__ == "__main__":
    STORAGE = sys.argv[2]
    ThreadingHTTPServer(("localhost", int(sys.argv[1])), Handler).serve_forever()
