#!/usr/bin/env python3
"""Stand-in for Azure Key Vault and its sign-in service (tenant "adfs"), on loopback over HTTPS.

Serves the secrets of store.json. A request without a token gets the bearer challenge; the token
comes from POST /adfs/oauth2/token for a client id and secret of the store; a secret is returned
only with a valid token (404 for an unknown name).
Usage: keyvault.py CERT KEY [PORT]  (setup.sh makes the certificate and starts it).
"""
import json, os, secrets, ssl, sys, time
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlparse, parse_qs

HERE = os.path.dirname(os.path.abspath(__file__))
STORE = json.load(open(os.environ.get("KEYVAULT_STORE", os.path.join(HERE, "store.json"))))
TOKENS = {}


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body, headers=None):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path.startswith("/.well-known/webfinger"):
            resource = parse_qs(url.query).get("resource", ["https://localhost"])[0]
            return self.reply(200, {"subject": resource, "links": [
                {"rel": "http://schemas.microsoft.com/rel/trusted-realm", "href": resource}]})
        if url.path.startswith("/secrets/"):
            auth = self.headers.get("Authorization", "")
            token = auth[7:] if auth.startswith("Bearer ") else None
            if token not in TOKENS or TOKENS[token] < time.time():
                return self.reply(401, {"error": {"code": "Unauthorized", "message": "Token missing or expired."}}, {
                    "WWW-Authenticate": 'Bearer authorization="https://localhost/adfs", resource="https://localhost"'})
            name = url.path.split("/")[2]
            if name not in STORE["secrets"]:
                return self.reply(404, {"error": {"code": "SecretNotFound",
                                                  "message": "A secret with (name/id) %s was not found in this key vault." % name}})
            host = self.headers.get("Host", "kv.localhost")
            return self.reply(200, {"value": STORE["secrets"][name], "id": "https://%s/secrets/%s/1" % (host, name),
                                    "attributes": {"enabled": True}})
        self.reply(404, {"error": {"code": "NotFound", "message": url.path}})

    def do_POST(self):
        url = urlparse(self.path)
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        if url.path.endswith("/oauth2/token"):
            client = form.get("client_id", [""])[0]
            if STORE["clients"].get(client) is None or STORE["clients"][client] != form.get("client_secret", [""])[0]:
                return self.reply(401, {"error": "invalid_client", "error_description": "Invalid client id or secret."})
            token = secrets.token_hex(16)
            TOKENS[token] = time.time() + 3600
            return self.reply(200, {"token_type": "Bearer", "expires_in": 3600, "access_token": token})
        self.reply(404, {"error": {"code": "NotFound", "message": url.path}})

    def log_message(self, fmt, *args):
        sys.stderr.write("keyvault: " + (fmt % args) + "\n")


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[3]) if len(sys.argv) > 3 else 443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(sys.argv[1], sys.argv[2])
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("keyvault: listening", flush=True)
    server.serve_forever()
