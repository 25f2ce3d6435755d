#!/usr/bin/env python3
"""Stand-in for the vendor's download servers (https://*.vendor.example and its sibling domains).

ELRITRA reaches it through http_proxy: it answers CONNECT, speaks TLS with a certificate for the
requested host signed by the stub CA, and serves files from a folder: HEAD with Content-Length, GET
(slowly under /slow/, so that a download can be cancelled; under /chunked/ in chunks with no length, as
servers that stream send), 404 otherwise. Every request line goes to the log, so download tracking
(status=) and usage reports can be read there.
Hosts starting with "foreign." get a certificate that doesn't name the vendor, "untrusted." a self-signed one.

usage: server.py PORT FILES_DIR CERT_DIR LOG_FILE
"""
import os
import socket
import ssl
import sys
import threading
import time
import urllib.parse

port, files, certs, log_path = int(sys.argv[1]), os.path.abspath(sys.argv[2]), sys.argv[3], sys.argv[4]
log_lock = threading.Lock()


def tls_context(name):
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(certs, name + ".pem"), os.path.join(certs, name + ".key"))
    return context


contexts = {name: tls_context(name) for name in ("server", "foreign", "untrusted")}


def log(line):
    with log_lock, open(log_path, "a") as log_file:
        log_file.write(line + "\n")


def read_head(conn):
    data = b""
    while b"\r\n\r\n" not in data:
        chunk = conn.recv(4096)
        if not chunk:
            return None
        data += chunk
    return data.split(b"\r\n\r\n")[0].decode("latin-1").split("\r\n")


def serve(conn, host):
    while True:
        head = read_head(conn)
        if not head:
            return
        log(host + " " + head[0])
        method, target = head[0].split(" ")[:2]
        path = urllib.parse.unquote(urllib.parse.urlsplit(target).path)
        slow = path.startswith("/slow/")
        if slow:
            path = path[len("/slow"):]
        chunked = path.startswith("/chunked/")
        if chunked:
            path = path[len("/chunked"):]
        file = os.path.normpath(os.path.join(files, path.lstrip("/")))
        if method not in ("GET", "HEAD") or not file.startswith(files + os.sep) or not os.path.isfile(file):
            conn.sendall(b"HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n")
            continue
        length = b"Transfer-Encoding: chunked" if chunked else b"Content-Length: %d" % os.path.getsize(file)
        conn.sendall(b"HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n%s\r\n\r\n" % length)
        if method == "GET":
            with open(file, "rb") as content:
                for block in iter(lambda: content.read(16384 if slow else 65536), b""):
                    conn.sendall(b"%x\r\n%s\r\n" % (len(block), block) if chunked else block)
                    if slow:
                        time.sleep(0.5)
            if chunked:
                conn.sendall(b"0\r\n\r\n")


def handle(client):
    try:
        head = read_head(client)
        if not head:
            return
        method, target = head[0].split(" ")[:2]
        if method != "CONNECT":
            log(head[0])
            client.sendall(b"HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")
            return
        host = target.rsplit(":", 1)[0]
        client.sendall(b"HTTP/1.1 200 Connection established\r\n\r\n")
        name = "foreign" if host.startswith("foreign.") else "untrusted" if host.startswith("untrusted.") else "server"
        serve(contexts[name].wrap_socket(client, server_side=True), host)
    except (OSError, ValueError):
        pass
    finally:
        client.close()


listener = socket.create_server(("127.0.0.1", port))
while True:
    connection, _ = listener.accept()
    threading.Thread(target=handle, args=(connection,), daemon=True).start()
