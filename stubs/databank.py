#!/usr/bin/env python3
"""Stand-in for the Databank card-terminal service (Databank.host): http://localhost:27028/.
Its terminal sits on the port that databank.json beside this file names. POST /ping {"port_num"};
POST / {"service_name": "doSaleTransaction" | "doSettlement", "service_params": {...}}.
A sale of a positive amount is approved (response_code "000") and kept in the batch; any other is declined."""
import json, os, threading
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = 27028
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "databank.json"), encoding="utf-8") as f:
    DATA = json.load(f)
BATCH = []
LOCK = threading.Lock()


def amount_of(text):
    try:
        return float(text)
    except (TypeError, ValueError):
        return 0.0


class Handler(BaseHTTPRequestHandler):
    def answer(self, body):
        raw = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        if self.path.strip("/") == "ping":
            if body.get("port_num") == DATA["terminal_port"]:
                return self.answer({"status_code": "ok", "status": True})
            return self.answer({"status_code": "error", "status": False, "msg": {
                "body": "Төхөөрөмж %s портод холбогдоогүй байна." % body.get("port_num"), "code": "E01", "module": "ping"}})
        params = body.get("service_params") or {}
        now = datetime.now()
        common = {"terminal_id": DATA["terminal_id"], "merchant_id": DATA["merchant_id"], "merchant_name": DATA["merchant_name"],
                  "date": now.strftime("%Y%m%d"), "time": now.strftime("%H%M%S"), "db_ref_no": params.get("db_ref_no")}
        with LOCK:
            if body.get("service_name") == "doSaleTransaction":
                amount = amount_of(params.get("amount"))
                if amount <= 0:
                    return self.answer({"status_code": "ok", "status": True, "response": dict(common,
                        response_code="013", response_msg="Гүйлгээний дүн буруу байна.", amount=params.get("amount"))})
                BATCH.append(amount)
                trace = "%06d" % len(BATCH)
                return self.answer({"status_code": "ok", "status": True, "response": dict(common,
                    response_code="000", response_msg="Approved", amount=params.get("amount"), entry_mode="CHIP Inserted",
                    pan="4000********%04d" % (1000 + len(BATCH)), card_holder_name="CARD HOLDER", rrn=now.strftime("%y%m%d") + trace,
                    auth_code="A" + trace[1:], trace_no=trace, batch_no="000001", app_name="VISA", model="STAND-IN")})
            if body.get("service_name") == "doSettlement":
                count, total = len(BATCH), sum(BATCH)
                BATCH.clear()
                return self.answer({"status_code": "ok", "status": True, "response": dict(common,
                    response_code="000", response_msg="Settled %d, %.2f" % (count, total))})
        self.answer({"status_code": "error", "status": False, "msg": {"body": "Unknown service", "code": "E02", "module": "service"}})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
