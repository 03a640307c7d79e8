# Stand-in for the update server's notification socket (the ws://127.0.0.1:8080/notifications that
# Sockets.json names), together with the plain file serving of `python -m http.server`.
#
#   python3 stubs/update-server/server.py [port]      (port 8080 unless given; binds 127.0.0.1)
#
# GET serves this folder's files. GET /notifications answers the WebSocket upgrade (RFC 6455: text
# frames, ping and close; one thread per connection). A work packet POSTed to /notify is sent,
# unchanged, as one text message to every connected client, and the reply says how many got it.
# The server relays what it is given and invents nothing. Standard library only.
import base64
import hashlib
import os
import struct
import sys
import threading
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

WEBSOCKET_GUID = b"258EAFA5-E914-47DA-95CA-C5AB0DC85B11"
TEXT, CLOSE, PING, PONG = 0x1, 0x8, 0x9, 0xA
clients = set()
clients_lock = threading.Lock()


class Client:
    """One open notification socket. Sends are serialized: /notify and the reader thread both write."""

    def __init__(self, reader, writer):
        self.reader, self.writer, self.lock = reader, writer, threading.Lock()

    def send(self, opcode, payload=b""):
        length = len(payload)
        if length < 126:
            head = struct.pack("!BB", 0x80 | opcode, length)
        elif length < 65536:
            head = struct.pack("!BBH", 0x80 | opcode, 126, length)
        else:
            head = struct.pack("!BBQ", 0x80 | opcode, 127, length)
        with self.lock:
            self.writer.write(head + payload)

    def receive(self):
        """The next frame as (opcode, unmasked payload, was it masked); opcode None when the peer is gone."""
        head = self.reader.read(2)
        if len(head) < 2:
            return None, b"", False
        opcode, masked, length = head[0] & 0x0F, bool(head[1] & 0x80), head[1] & 0x7F
        if length == 126:
            length = struct.unpack("!H", self.reader.read(2))[0]
        elif length == 127:
            length = struct.unpack("!Q", self.reader.read(8))[0]
        mask = self.reader.read(4) if masked else b"\0\0\0\0"
        data = self.reader.read(length)
        if len(data) < length:
            return None, b"", False
        return opcode, bytes(b ^ mask[i % 4] for i, b in enumerate(data)), masked


class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        if self.path.split("?")[0] != "/notifications":
            return super().do_GET()
        key = self.headers.get("Sec-WebSocket-Key", "").strip()
        if "websocket" not in self.headers.get("Upgrade", "").lower() or not key or self.headers.get("Sec-WebSocket-Version") != "13":
            self.send_response(426)
            self.send_header("Sec-WebSocket-Version", "13")
            self.send_header("Content-Length", "0")
            return self.end_headers()
        self.protocol_version = "HTTP/1.1"  # the 101 answer must be HTTP/1.1
        self.send_response(101)
        self.send_header("Upgrade", "websocket")
        self.send_header("Connection", "Upgrade")
        self.send_header("Sec-WebSocket-Accept", base64.b64encode(hashlib.sha1(key.encode() + WEBSOCKET_GUID).digest()).decode())
        self.end_headers()
        self.close_connection = True
        client = Client(self.rfile, self.wfile)
        with clients_lock:
            clients.add(client)
        try:
            self.serve_socket(client)
        except (OSError, struct.error):
            pass
        finally:
            with clients_lock:
                clients.discard(client)

    def serve_socket(self, client):
        # Text, binary, continuation and pong frames from a client are read and dropped.
        while True:
            opcode, payload, masked = client.receive()
            if opcode is None:
                return
            if not masked:  # clients must mask their frames: protocol error
                return client.send(CLOSE, struct.pack("!H", 1002))
            if opcode == PING:
                client.send(PONG, payload)
            elif opcode == CLOSE:  # answer with the same status code, then hang up
                return client.send(CLOSE, payload[:2])

    def do_POST(self):
        if self.path.split("?")[0] != "/notify":
            return self.send_error(404)
        packet = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            packet.decode("utf-8")
        except UnicodeDecodeError:
            return self.send_error(400, "A text message must be UTF-8")
        with clients_lock:
            targets = list(clients)
        sent = 0
        for client in targets:
            try:
                client.send(TEXT, packet)
                sent += 1
            except OSError:
                pass
        reply = f"Sent to {sent} client(s)\n".encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    folder = os.path.dirname(os.path.abspath(__file__))
    with ThreadingHTTPServer(("127.0.0.1", port), partial(Handler, directory=folder)) as server:
        print(f"Serving {folder} at http://127.0.0.1:{port}/, notifications at ws://127.0.0.1:{port}/notifications, POST packets to /notify", flush=True)
        try:
            server.serve_forever()
        except KeyboardInterrupt:
            pass
