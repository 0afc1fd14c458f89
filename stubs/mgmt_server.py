#!/usr/bin/env python3
"""Stand-in for the management server that both programs reach over HTTPS at
string.Format(TSAConstants.FMCConstants["BaseURL"], address, port) + the routes in FMCConstants:
the configuration program's connection tests (001 TsAgent.Manager.FMCManager) and the service's
tokens and user bindings (003 TSAgentService.manager.impl.FMCManager).

Routes, as those classes call them:
  POST   AuthURL        Basic user:password -> token in the X-auth-access-token response header
  POST   RevokeAuthURL  X-auth-access-token -> that token stops working
  GET    DomainURL      Authorization: Bearer TOKEN (or X-auth-access-token) -> 200 or 401
  POST   UserIdentityURL            FMCUserIdentity JSON -> stored, answered with a new "id"
  DELETE UserIdentityURL/ID         removes that binding
  DELETE UserIdentityURL/deleteby?agent_id=NAME   removes every binding whose agentInfo is NAME
Errors are FMCError JSON ({"error": {"messages": [{"description": ...}]}}). Everything is held
in memory, so a restart forgets tokens and bindings. Standard library only; TLS from mkcert.sh.
"""
import argparse, base64, json, os, ssl, threading, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

API = "/api/"
AUTH = API + "fmi_platform/v1/identityauth/generatetoken"
REVOKE = API + "fmi_platform/v1/identityauth/revokeaccess"
BINDINGS = API + "identity/v1/identity/useridentity"
DOMAIN = API + "fmc_platform/v1/info/domain"
# TSAConstants.ERR_MSG_ACCESS_TOKEN_INVALID and ERR_MSG_ACCESS_TOKEN_INVALID_SESSION_EXPIRED:
# the service renews its token and sends the request again on either text.
TOKEN_INVALID = "Access token invalid."
TOKEN_EXPIRED = "Session expired, please generate a new token."

lock = threading.Lock()
tokens = {}    # issued token -> time issued
bindings = {}  # id -> stored FMCUserIdentity


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # answers the client's "Expect: 100-continue" at once

    def log_message(self, fmt, *args):
        pass

    def handle_one_request(self):
        self.close_connection = True
        super().handle_one_request()

    def route(self):
        url = urlsplit(self.path)
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8", "replace") if length else ""
        print("%s %s %s" % (time.strftime("%H:%M:%S"), self.command, self.path), flush=True)
        for name in ("Authorization", "X-auth-access-token", "Content-Type"):
            if self.headers.get(name) is not None:
                print("    %s: %s" % (name, self.headers.get(name)), flush=True)
        if body:
            print("    body: " + body, flush=True)
        return url.path.rstrip("/"), parse_qs(url.query), body

    def answer(self, status, obj=None, headers=None):
        data = json.dumps(obj).encode() if obj is not None else b""
        self.send_response(status)
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        if data:
            self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(data)
        print("    -> %d %s" % (status, data.decode()), flush=True)

    def error(self, status, description):
        self.answer(status, {"error": {"category": "FRAMEWORK", "severity": "ERROR",
                                       "messages": [{"description": description}]}})

    def caller_error(self):
        """The token check of every route but AuthURL: None when the caller may go on."""
        auth = self.headers.get("Authorization", "")
        token = self.headers.get("X-auth-access-token")
        if token is None and auth.startswith("Bearer "):
            return None if cfg.cloud_token and auth[7:] == cfg.cloud_token else TOKEN_INVALID
        with lock:
            issued = tokens.get(token)
        if issued is None:
            return TOKEN_INVALID
        if cfg.token_ttl and time.time() - issued > cfg.token_ttl:
            return TOKEN_EXPIRED
        return None

    def do_POST(self):
        path, _, body = self.route()
        if path == AUTH:
            auth = self.headers.get("Authorization", "")
            try:
                user, _, password = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
            except ValueError:
                user = password = None
            if not auth.startswith("Basic ") or (user, password) != (cfg.user, cfg.password):
                return self.error(401, "Unauthorized: invalid user name or password.")
            token = str(uuid.uuid4())
            with lock:
                tokens[token] = time.time()
            return self.answer(204, headers={"X-auth-access-token": token})
        if path not in (REVOKE, BINDINGS):
            return self.error(404, "No such resource: " + path)
        failure = self.caller_error()
        if failure:
            return self.error(401, failure)
        if path == REVOKE:
            with lock:
                tokens.pop(self.headers.get("X-auth-access-token"), None)
            return self.answer(204)
        try:
            binding = json.loads(body)
            if not isinstance(binding, dict):
                raise ValueError
        except ValueError:
            return self.error(400, "Request body is not a user identity JSON object.")
        binding["id"] = str(uuid.uuid4())
        with lock:
            bindings[binding["id"]] = binding
            show_bindings()
        self.answer(201, binding)

    def do_GET(self):
        path, _, _ = self.route()
        if path != DOMAIN:
            return self.error(404, "No such resource: " + path)
        failure = self.caller_error()
        if failure:
            return self.error(401, failure)
        self.answer(200, {"items": [{"name": "Global", "type": "Domain"}], "paging": {"count": 1}})

    def do_DELETE(self):
        path, query, _ = self.route()
        if not path.startswith(BINDINGS + "/"):
            return self.error(404, "No such resource: " + path)
        failure = self.caller_error()
        if failure:
            return self.error(401, failure)
        key = path[len(BINDINGS) + 1:]
        with lock:
            if key == "deleteby":
                agent = (query.get("agent_id") or [""])[0]
                gone = [b for b in bindings.values() if b.get("agentInfo") == agent]
            else:
                gone = [bindings[key]] if key in bindings else []
            for b in gone:
                del bindings[b["id"]]
            if gone:
                show_bindings()
        if key != "deleteby" and not gone:
            return self.error(404, "No user identity with id " + key)
        self.answer(200, gone if key == "deleteby" else gone[0])


def show_bindings():
    print("    bindings held: %d" % len(bindings), flush=True)
    for b in bindings.values():
        r = b.get("srcPatRange") or {}
        print("      %s agent=%s user=%s\\%s ip=%s ports=%s-%s (patRangeStart %s)" % (
            b["id"], b.get("agentInfo"), b.get("domain"), b.get("user"), b.get("srcIpAddress"),
            r.get("userPatStart"), r.get("userPatEnd"), r.get("patRangeStart")), flush=True)


if __name__ == "__main__":
    tls = os.path.join(os.path.dirname(os.path.abspath(__file__)), "state", "tls")
    p = argparse.ArgumentParser(description="Management server stand-in (HTTPS).")
    p.add_argument("--host", default="localhost")
    p.add_argument("--port", type=int, default=8443)
    p.add_argument("--user", required=True, help="user name that gets a token")
    p.add_argument("--password", required=True, help="its password")
    p.add_argument("--cloud-token", default="", help="token accepted as 'Authorization: Bearer'")
    p.add_argument("--token-ttl", type=float, default=0, help="seconds an issued token lives (0: no end)")
    p.add_argument("--cert", default=os.path.join(tls, "localhost.crt"))
    p.add_argument("--key", default=os.path.join(tls, "localhost.key"))
    cfg = p.parse_args()
    server = ThreadingHTTPServer((cfg.host, cfg.port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cfg.cert, cfg.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("management server stand-in on https://%s:%d%s (user %s)" % (
        cfg.host, server.server_address[1], API, cfg.user), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
