#!/usr/bin/env python3
"""Stand-in for the kiosk backend (Api.apiUrl; App.config apiUrl points here): http://localhost:27029/.
Kiosks, users and member sales come from backend.json beside this file and live in memory.
kiosk/get and token are open; every other route wants a bearer token that token issued (else 401).
Answers are MyResult JSON: {"status", "message", "data"}."""
import json, os, secrets, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

PORT = 27029
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "backend.json"), encoding="utf-8") as f:
    DATA = json.load(f)
TOKENS = set()
RECORDS = {"tdb/purchase": [], "ippos/purchase": [], "ippos/databank": []}
LOCK = threading.Lock()


def result(status, message="", data=None):
    return {"status": status, "message": message, "data": data}


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body):
        raw = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def authorized(self):
        auth = self.headers.get("Authorization", "")
        return auth.startswith("Bearer ") and auth[7:] in TOKENS

    def route(self, method):
        url = urlparse(self.path)
        path, query = url.path.strip("/"), parse_qs(url.query)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if path == "kiosk/get":
            config = DATA["kiosks"].get(query.get("id", [""])[0])
            return self.answer(200, result(True, "", config) if config else result(False, "Киоскийн түлхүүр бүртгэлгүй байна."))
        if path == "token" and method == "POST":
            form = {k: v[0] for k, v in parse_qs(body).items()}
            if form.get("username") not in DATA["users"] or DATA["users"][form["username"]] != form.get("password") or form.get("grant_type") != "password":
                return self.answer(400, {"error": "invalid_grant", "error_description": "Нэвтрэх нэр эсвэл нууц үг буруу байна."})
            token = secrets.token_hex(16)
            TOKENS.add(token)
            return self.answer(200, {"access_token": token, "token_type": "bearer", "expires_in": 86400})
        if not self.authorized():
            return self.answer(401, result(False, "Authorization has been denied for this request."))
        with LOCK:
            if path == "member/sale/pay" and method == "POST":
                pay = json.loads(body)
                sale = DATA["sales"].get(pay.get("memberSaleId"))
                if sale is None:
                    return self.answer(200, result(False, "Борлуулалт олдсонгүй."))
                sale.update(orderStatus=3, paidPrice=pay.get("price"), paymentType=pay.get("paymentType"))
                return self.answer(200, result(True, "", dict(sale, id=pay["memberSaleId"])))
            if path == "member/sale/get":
                sale_id = query.get("id", [""])[0]
                sale = DATA["sales"].get(sale_id)
                return self.answer(200, result(True, "", dict(sale, id=sale_id)) if sale else result(False, "Борлуулалт олдсонгүй."))
            if path in RECORDS and method == "POST":
                RECORDS[path].append(json.loads(body))
                return self.answer(200, result(True, "", len(RECORDS[path])))
        self.answer(404, result(False, "Not found: " + path))

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
