#!/usr/bin/env python3
"""Stand-in for the patch hosts patch.example and vanilla-patch.example.

python3 serve.py ROOT PORT serves ROOT/<host>/<path> over https alone: the launcher reaches it
through https_proxy, and each CONNECT <host>:443 tunnel is answered with TLS and serves that host.
At start it makes ROOT/patch-server.pem, a self-signed certificate for both hosts, where missing
(with the openssl command); the launcher must trust it. It writes both patch lists into every
folder ROOT/<host>/<folder>/, each listing every file below that folder: manifest.json.7z (a 7z
archive holding manifest.json, made with the 7z command of p7zip-full) and PList.gz (the same
JSON, gzip-compressed). An entry is
{"Name": path relative to the folder with "/", "Size": bytes, "Hash": lowercase hex MD5}.
"""
import gzip
import hashlib
import json
import os
import ssl
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

HOSTS = ("patch.example", "vanilla-patch.example")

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


def make_certificate(root):
    cert, key = os.path.join(root, "patch-server.pem"), os.path.join(root, "patch-server.key")
    if not os.path.isfile(cert):
        names = ",".join("DNS:" + host for host in HOSTS)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30",
                        "-subj", "/CN=" + HOSTS[0], "-addext", "subjectAltName=" + names,
                        "-keyout", key, "-out", cert], check=True, stderr=subprocess.DEVNULL)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    return context


class Handler(BaseHTTPRequestHandler):
    host = ""

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.host = self.path.rsplit(":", 1)[0]
        self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.close_connection = False

    def do_GET(self):
        host = self.host
        root = os.path.realpath(self.server.root)
        path = os.path.realpath(os.path.join(root, host, unquote(urlsplit(self.path).path).lstrip("/")))
        if not host or not path.startswith(root + os.sep) or not os.path.isfile(path):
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
    for host in HOSTS:
        for folder in sorted(os.listdir(os.path.join(root, host))):
            if os.path.isdir(os.path.join(root, host, folder)):
                write_lists(os.path.join(root, host, folder))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.root = root
    server.tls = make_certificate(root)
    print(f"Serving {root} on 127.0.0.1:{port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
