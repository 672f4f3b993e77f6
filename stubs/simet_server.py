#!/usr/bin/env python3
"""STAND-IN for NIC.br's SIMET services, run on this machine (127.0.0.1).

HTTPS on 443 (certificate and key given as arguments) and plain HTTP on 80, both serving:
  GET /service-list/services               the service list: services.json beside this file, or
                                           run/services.json while that file is there (a test's list)
  the agent registry API under the base path of services.json (agent-registry/):
  POST v2/agents                           registers an agent (new agent_id and agent_token)
  GET|PUT v2/agents/{id}                   returns / updates it
  GET v2/agents/{id}/participant           204 while unpaired, 200 with the participant's id
  GET v2/agents/{id}/access_tokens         a new view_results token
  PUT|DELETE v2/agent-pairing?participant-id=..;engine-name=..;agent-secret=..[;set-waiting-for-pairing=..]
                                           pairs / unpairs when agent-secret is the agent's secret
Every call but the registration needs "Authorization: Bearer <agent_token>". Agents live in memory.
"""
import json
import os
import ssl
import sys
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
BASE = "/agent-registry/v2/"
AGENTS = {}
LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body=None):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return json.loads(self.rfile.read(length)) if length else {}

    def agent_of_token(self):
        token = (self.headers.get("Authorization") or "").replace("Bearer ", "", 1)
        return next((a for a in AGENTS.values() if a["agent_token"] == token), None)

    def view(self, agent, **extra):
        shown = {k: v for k, v in agent.items() if k != "secret"}
        shown.update(extra)
        return shown

    def handle_any(self):
        path, _, query = self.path.partition("?")
        if path == "/service-list/services" and self.command == "GET":
            listed = os.path.join(HERE, "run", "services.json")
            with open(listed if os.path.exists(listed) else os.path.join(HERE, "services.json"), "rb") as f:
                return self.reply(200, json.load(f))
        if not path.startswith(BASE):
            return self.reply(404)
        parts = path[len(BASE):].strip("/").split("/")
        with LOCK:
            if parts == ["agents"] and self.command == "POST":
                agent = self.body()
                agent.update(agent_id=str(uuid.uuid4()), agent_token=uuid.uuid4().hex,
                             has_pairing=False, participant_id=None)
                AGENTS[agent["agent_id"]] = agent
                return self.reply(201, self.view(agent))
            agent = self.agent_of_token()
            if agent is None:
                return self.reply(401)
            if parts[0] == "agents" and len(parts) >= 2:
                if parts[1] != agent["agent_id"]:
                    return self.reply(401)
                if len(parts) == 2 and self.command == "GET":
                    return self.reply(200, self.view(agent))
                if len(parts) == 2 and self.command == "PUT":
                    changes = self.body()
                    for key in ("agent_id", "agent_token", "has_pairing", "participant_id"):
                        changes.pop(key, None)
                    agent.update(changes)
                    return self.reply(200, self.view(agent))
                if parts[2:] == ["participant"] and self.command == "GET":
                    if not agent["has_pairing"]:
                        return self.reply(204)
                    return self.reply(200, self.view(agent, id=agent["participant_id"]))
                if parts[2:] == ["access_tokens"] and self.command == "GET":
                    return self.reply(200, {"access_tokens": {"view_results": uuid.uuid4().hex}})
            if parts == ["agent-pairing"] and self.command in ("PUT", "DELETE"):
                args = dict(p.partition("=")[::2] for p in query.replace("&", ";").split(";") if p)
                if args.get("agent-secret") != agent.get("secret") or not args.get("participant-id"):
                    return self.reply(403, {"error": "pairing refused"})
                pairing = self.command == "PUT"
                agent.update(has_pairing=pairing, participant_id=args["participant-id"] if pairing else None,
                             waiting_for_pairing=not pairing and args.get("set-waiting-for-pairing", "").lower() == "true")
                return self.reply(200, self.view(agent, direct_pairing_with_agent=pairing))
        return self.reply(404)

    do_GET = do_POST = do_PUT = do_DELETE = handle_any


def serve(port, context=None):
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    if context:
        server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    server.serve_forever()


if __name__ == "__main__":
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(sys.argv[1], sys.argv[2])
    threading.Thread(target=serve, args=(80,), daemon=True).start()
    serve(443, context)
