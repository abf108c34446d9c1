#!/usr/bin/env python3
"""Stand-in for the update site that src/Utils/Updater.cs asks: an HTTP server on 127.0.0.1 that answers
the version path with the number held in the file `version` beside it (or the file given second).
The program reaches it through the http_proxy environment variable.
Usage: server.py [port (8080)] [version file]"""
import http.server, os, sys, urllib.parse

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
VERSION_FILE = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "version")


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if urllib.parse.urlsplit(self.path).path != "/ucontrol/version-win":
            self.send_error(404)
            return
        with open(VERSION_FILE, "rb") as f:
            body = f.read().strip()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
