#!/usr/bin/env python3
"""Stands in for the outside SMS gateway that xSendEasy sends to (form posts over HTTP on 127.0.0.1).

POST /send with user, password, message, one or more "to" numbers and option1..option6: the gateway checks the account
(-1 when the user or password is wrong), the message (-3 when empty) and every number (-2 when one is not 9 to 15 digits,
with an optional leading +; then none is sent), records one message per number and answers the id of the first.
GET /messages lists the recorded messages as JSON, newest last.
usage: gateway.py host port user password
"""
import json
import re
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

account = (sys.argv[3], sys.argv[4])
messages = []
lock = threading.Lock()


def send(form):
    first = lambda k: form.get(k, [""])[0]
    if (first("user"), first("password")) != account:
        return -1
    if not first("message").strip():
        return -3
    numbers = [n.strip() for n in form.get("to", [])]
    if not numbers or not all(re.fullmatch(r"\+?\d{9,15}", n) for n in numbers):
        return -2
    with lock:
        ids = []
        for number in numbers:
            ids.append(len(messages) + 1)
            messages.append({"id": ids[-1], "to": number, "message": first("message"),
                             "options": [first("option%d" % i) for i in range(1, 7)]})
    print(json.dumps(messages[-len(ids):]), flush=True)
    return ids[0]


class Gateway(BaseHTTPRequestHandler):
    def reply(self, text, status=200, kind="text/plain"):
        data = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/messages":
            with lock:
                return self.reply(json.dumps(messages), kind="application/json")
        self.reply("not found", 404)

    def do_POST(self):
        if self.path != "/send":
            return self.reply("not found", 404)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        self.reply(str(send(parse_qs(body, keep_blank_values=True))))


if __name__ == "__main__":
    ThreadingHTTPServer((sys.argv[1], int(sys.argv[2])), Gateway).serve_forever()
