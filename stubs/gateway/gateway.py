#!/usr/bin/env python3
"""Stand-in for the cloud gateway the agent posts to.

It is reached as the HTTP proxy (http_proxy): for CONNECT host:443 it speaks TLS itself with a
certificate for the endpoint host names, signed by the CA that start.sh makes. Each POST to
/{ServiceName}/{RestAPI} is checked for the x-api-key header and a JSON body with an operationType;
an accepted body is appended as one line to the records file.
Usage: gateway.py PORT API_KEY CERT KEY RECORDS_FILE
"""
import json
import ssl
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, API_KEY, CERT, KEY, RECORDS = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4], sys.argv[5]
CONTEXT = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
CONTEXT.load_cert_chain(CERT, KEY)
LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        tls = CONTEXT.wrap_socket(self.connection, server_side=True)
        Handler(tls, self.client_address, self.server)
        self.close_connection = True

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("x-api-key") != API_KEY:
            return self.answer(401, "Invalid API key")
        try:
            record = json.loads(body)
        except ValueError:
            return self.answer(400, "Body is not JSON")
        if not isinstance(record, dict) or "operationType" not in record:
            return self.answer(400, "operationType missing")
        with LOCK, open(RECORDS, "a", encoding="utf-8") as records:
            records.write(json.dumps(record, ensure_ascii=False) + "\n")
        self.answer(200, "Success")

    def answer(self, status, message):
        data = json.dumps({"StatusCode": status, "Message": message}).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        sys.stderr.write("gateway: " + format % args + "\n")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
