#!/usr/bin/env python3
"""Stand-in for the REST service at http://services.example:8081, reached as the HTTP proxy, so
it takes absolute-form request lines. GET <name>.svc/ (names case-insensitive) is answered with
{"meta":{"success":true,"numResults":n},"data":[...]} from the seed file.
Usage: rest.py PORT_FILE SEED_FILE."""
import json
import re
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

with open(sys.argv[2]) as f:
    SEED = {name.lower(): items for name, items in json.load(f).items()}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_GET(self):
        match = re.fullmatch(r'/(\w+)\.svc/?', urllib.parse.urlsplit(self.path).path)
        items = SEED.get(match.group(1).lower()) if match else None
        if items is None:
            status, body = 404, {'meta': {'success': False, 'errorMessage': 'not found', 'numResults': 0}, 'data': None}
        else:
            status, body = 200, {'meta': {'success': True, 'numResults': len(items)}, 'data': items}
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', 0), Handler)
    server.daemon_threads = True
    with open(sys.argv[1], 'w') as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()
