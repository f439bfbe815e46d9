#!/usr/bin/env python3
"""Stand-in for Microsoft's sign-in service (login.microsoftonline.com), reached as the HTTPS
proxy: it answers CONNECT, then speaks TLS itself with a certificate for the requested host,
signed by the CA that run.sh makes. Inside the tunnel it answers MSAL's instance-discovery GET
and the client-credentials token POST (/{tenant}/oauth2/v2.0/token) with a fresh bearer token.
Usage: signin.py PORT_FILE CA_CERT CA_KEY."""
import json
import os
import secrets
import ssl
import subprocess
import sys
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT_FILE, CA_CERT, CA_KEY = sys.argv[1:4]
STATE = os.path.dirname(os.path.abspath(CA_CERT))
contexts = {}
lock = threading.Lock()


def context_for(host):
    """A TLS server context with a certificate for host, signed by the CA; made once per host."""
    with lock:
        if host not in contexts:
            base = os.path.join(STATE, host)
            with open(base + '.ext', 'w') as f:
                f.write(f'subjectAltName=DNS:{host}\n')
            subprocess.run(['openssl', 'req', '-new', '-newkey', 'rsa:2048', '-nodes', '-keyout', base + '.key',
                            '-subj', f'/CN={host}', '-out', base + '.csr'], check=True, capture_output=True)
            subprocess.run(['openssl', 'x509', '-req', '-in', base + '.csr', '-CA', CA_CERT, '-CAkey', CA_KEY,
                            '-CAcreateserial', '-days', '2', '-extfile', base + '.ext', '-out', base + '.pem'],
                           check=True, capture_output=True)
            context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            context.load_cert_chain(base + '.pem', base + '.key')
            contexts[host] = context
        return contexts[host]


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    host = None

    def do_CONNECT(self):
        self.host = self.path.split(':')[0]
        self.send_response(200, 'Connection Established')
        self.end_headers()
        self.wfile.flush()
        self.connection = context_for(self.host).wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile('rb')
        self.wfile = self.connection.makefile('wb')
        self.close_connection = False
        while not self.close_connection:
            self.handle_one_request()

    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        self.wfile.flush()

    def do_GET(self):
        if '/discovery/instance' in self.path:
            self.reply(200, {'tenant_discovery_endpoint': f'https://{self.host}/common/v2.0/.well-known/openid-configuration',
                             'api-version': '1.1',
                             'metadata': [{'preferred_network': self.host, 'preferred_cache': self.host, 'aliases': [self.host]}]})
        else:
            self.reply(404, {'error': 'not_found'})

    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        if self.path.endswith('/oauth2/v2.0/token') and form.get('grant_type') == ['client_credentials'] and form.get('client_id'):
            self.reply(200, {'token_type': 'Bearer', 'expires_in': 3599, 'ext_expires_in': 3599,
                             'access_token': secrets.token_urlsafe(32)})
        else:
            self.reply(400, {'error': 'invalid_request', 'error_description': 'client credentials are required'})


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', 0), Handler)
    server.daemon_threads = True
    with open(PORT_FILE, 'w') as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()
