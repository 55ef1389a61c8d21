#!/usr/bin/env python3
"""Stand-in for the game, installer and statistics servers: serves a folder of data over HTTP on 127.0.0.1.

GET and HEAD answer with Content-Length, a Range request with 206, the query string is ignored, and an
absolute-URI (proxy) request is served by its path, so http_proxy pointed here brings any host's URL to
this machine. Each POST body is recorded on a line of the record file.
Usage: server.py DATA_FOLDER PORT RECORD_FILE"""
import os, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

data, port, record = sys.argv[1], int(sys.argv[2]), sys.argv[3]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def local_path(self):
        path = os.path.normpath(unquote(urlsplit(self.path).path)).lstrip("/")
        return os.path.join(data, path)

    def do_HEAD(self):
        self.serve(body=False)

    def do_GET(self):
        self.serve(body=True)

    def serve(self, body):
        path = self.local_path()
        if not os.path.isfile(path):
            self.send_error(404)
            return
        size = os.path.getsize(path)
        start, end = 0, size - 1
        match = re.fullmatch(r"bytes=(\d*)-(\d*)", self.headers.get("Range", ""))
        if match and match.group(1):
            start = int(match.group(1))
            end = min(int(match.group(2)), end) if match.group(2) else end
            self.send_response(206)
            self.send_header("Content-Range", "bytes %d-%d/%d" % (start, end, size))
        else:
            self.send_response(200)
        self.send_header("Content-Length", str(end - start + 1))
        self.end_headers()
        if body:
            with open(path, "rb") as f:
                f.seek(start)
                self.wfile.write(f.read(end - start + 1))

    def do_POST(self):
        content = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with open(record, "ab") as f:
            f.write(content.replace(b"\n", b" ") + b"\n")
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, format, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
