#!/usr/bin/env python3
"""Stand-in for the patch hosts patch.example and vanilla-patch.example.

python3 serve.py ROOT PORT serves ROOT/<host>/<path>, the host taken from a proxy-style request
URI (http://host/path) or from the Host header, so the launcher reaches it through http_proxy.
At start it writes both patch lists into every folder ROOT/<host>/<folder>/, each listing every
file below that folder: manifest.json.7z (a 7z archive holding manifest.json, made with the 7z
command of p7zip-full) and PList.gz (the same JSON, gzip-compressed). An entry is
{"Name": path relative to the folder with "/", "Size": bytes, "Hash": lowercase hex MD5}.
"""
import gzip
import hashlib
import json
import os
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

LISTS = ("manifest.json.7z", "PList.gz")


def list_folder(folder):
    entries = []
    for directory, _, files in os.walk(folder):
        for name in sorted(files):
            path = os.path.join(directory, name)
            relative = os.path.relpath(path, folder).replace(os.sep, "/")
            if relative in LISTS:
                continue
            with open(path, "rb") as f:
                digest = hashlib.md5(f.read()).hexdigest()
            entries.append({"Name": relative, "Size": os.path.getsize(path), "Hash": digest})
    return entries


def write_lists(folder):
    manifest = json.dumps(list_folder(folder), indent=1).encode()
    with gzip.open(os.path.join(folder, "PList.gz"), "wb") as f:
        f.write(manifest)
    with tempfile.TemporaryDirectory() as work:
        with open(os.path.join(work, "manifest.json"), "wb") as f:
            f.write(manifest)
        subprocess.run(["7z", "a", "-bd", "-y", "list.7z", "manifest.json"], cwd=work,
                       check=True, stdout=subprocess.DEVNULL)
        os.replace(os.path.join(work, "list.7z"), os.path.join(folder, "manifest.json.7z"))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = url.hostname or self.headers.get("Host", "").split(":")[0]
        root = os.path.realpath(self.server.root)
        path = os.path.realpath(os.path.join(root, host, unquote(url.path).lstrip("/")))
        if not path.startswith(root + os.sep) or not os.path.isfile(path):
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(os.path.getsize(path)))
        self.end_headers()
        with open(path, "rb") as f:
            while chunk := f.read(65536):
                self.wfile.write(chunk)


def main():
    root, port = sys.argv[1], int(sys.argv[2])
    for host in sorted(os.listdir(root)):
        for folder in sorted(os.listdir(os.path.join(root, host))):
            if os.path.isdir(os.path.join(root, host, folder)):
                write_lists(os.path.join(root, host, folder))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.root = root
    print(f"Serving {root} on 127.0.0.1:{port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
