#!/usr/bin/env python3
"""Stands in for the outside medical claims switch and the medical aids behind it (JSON over HTTP on 127.0.0.1).

The switch checks each claim it is sent and keeps the ones it accepts, queued for the medical aid; the medical aid
answers them when the practice asks for its delayed responses. Every answer is worked out from the claim as it was
sent: the switch refuses a claim without a scheme, a member number or billable lines (party 01, result 03); the medical
aid pays each line with a diagnosis the scheme's share the practice claimed and rejects a line without one (party 02:
result 04 all paid, 05 partly, 03 none), and answers a reversal of a claim it has answered at once (result 06).
usage: switch.py [host] [port]
"""
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

claims = {}    # claim log reference -> claim as sent
answered = set()
queue = []     # references of accepted claims the medical aid has not answered
lock = threading.Lock()


def answer(claim, party, result, description, delivery, lines=(), errors=(), reversal_allowed=False):
    return {"reference": claim["reference"], "invoiceNo": claim["invoiceNo"], "party": party, "result": result,
            "description": description, "delivery": delivery, "reversalAllowed": reversal_allowed,
            "lines": list(lines), "errors": list(errors)}


def check(claim):
    errors = []
    if not claim.get("scheme"):
        errors.append({"code": "E01", "description": "No medical scheme given."})
    if not claim.get("member"):
        errors.append({"code": "E02", "description": "No membership number given."})
    if not claim.get("lines"):
        errors.append({"code": "E03", "description": "The claim has no billing lines."})
    for line in claim.get("lines", []):
        if not line.get("code") or float(line.get("amount", 0)) <= 0:
            errors.append({"code": "E04", "description": "Line %s has no procedure code or amount." % line.get("lineId")})
    return errors


def adjudicate(claim):
    lines = []
    for line in claim["lines"]:
        claimed = round(float(line["amount"]), 2)
        if line.get("icd"):
            paid, message = round(float(line["liableMed"]), 2), "Paid"
        else:
            paid, message = 0.0, "Rejected: no diagnosis (ICD-10) code"
        lines.append({"lineId": line["lineId"], "code": line["code"], "claimed": claimed, "paid": paid,
                      "patient": round(claimed - paid, 2), "message": message})
    paid = [l for l in lines if l["paid"] > 0]
    result, description = ("04", "Approved") if len(paid) == len(lines) else ("05", "Partly approved") if paid else ("03", "Rejected")
    return answer(claim, "02", result, description, "02", lines, reversal_allowed=True)


class Switch(BaseHTTPRequestHandler):
    def reply(self, body, status=200):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/status":
            return self.reply({"online": True})
        if self.path == "/responses":
            with lock:
                responses = [adjudicate(claims[r]) for r in queue]
                answered.update(queue)
                queue.clear()
            return self.reply({"responses": responses})
        self.reply({"error": "not found"}, 404)

    def do_POST(self):
        claim = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        print(self.path, json.dumps(claim), flush=True)
        with lock:
            if self.path == "/claim":
                errors = check(claim)
                if errors:
                    return self.reply(dict(answer(claim, "01", "03", "Rejected by the switch", "01", errors=errors), accepted=False))
                claims[claim["reference"]] = claim
                queue.append(claim["reference"])
                return self.reply(dict(answer(claim, "01", "01", "Queued", "01"), accepted=True))
            if self.path == "/reverse":
                if claim.get("original") not in answered:
                    error = {"code": "E05", "description": "The medical aid has not answered this claim, so it cannot be reversed."}
                    return self.reply(dict(answer(claim, "01", "03", "Reversal refused", "01", errors=[error]), accepted=False))
                answered.discard(claim["original"])
                original = claims[claim["original"]]
                lines = [{"lineId": l["lineId"], "code": l["code"], "claimed": -round(float(l["amount"]), 2), "paid": 0.0, "patient": 0.0,
                          "message": "Reversed"} for l in original["lines"]]
                return self.reply(dict(answer(claim, "02", "06", "Reversed", "01", lines), accepted=True))
        self.reply({"error": "not found"}, 404)


if __name__ == "__main__":
    host = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.1"
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 9100
    ThreadingHTTPServer((host, port), Switch).serve_forever()
