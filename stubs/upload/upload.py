# Stand-in for the company's image upload server: python3 upload.py PORT STOREDIR
import http.server
import os
import re
import sys
import uuid

PORT, STORE = int(sys.argv[1]), sys.argv[2]
os.makedirs(STORE, exist_ok=True)


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body, ctype="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        delim = b"\r\n" + data.split(b"\r\n", 1)[0]
        start, end = data.find(b"\r\n\r\n") + 4, data.rfind(delim)
        if self.path.split("?")[0] != "/upload" or start < 4 or end < start:
            return self.reply(400, b"bad upload")
        name = uuid.uuid4().hex + ".jpg"
        with open(os.path.join(STORE, name), "wb") as f:
            f.write(data[start:end])
        host = self.headers.get("Host", "127.0.0.1")
        host += "" if ":" in host else ":%d" % PORT
        self.reply(200, ("http://%s/images/%s" % (host, name)).encode())

    def do_GET(self):
        m = re.fullmatch(r"/images/(\w+\.jpg)", self.path)
        path = m and os.path.join(STORE, m.group(1))
        if not path or not os.path.isfile(path):
            return self.reply(404, b"not found")
        with open(path, "rb") as f:
            self.reply(200, f.read(), "image/jpeg")


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
