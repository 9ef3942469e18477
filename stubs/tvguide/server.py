#!/usr/bin/env python3
# Stand-in for the listings website that NLGrabXMLTV downloads from; it is not that site.
# Usage: server.py LISTINGS_DIR [PORT]   (PORT 0 or none: a free port; the port is printed first)
# It binds to 127.0.0.1 and is reached as an HTTP proxy (http_proxy=http://127.0.0.1:PORT/), so the
# request line carries the full address and only the file name of its path is used:
#   /xmltv.dtd               -> LISTINGS_DIR/xmltv.dtd, else the placeholder beside this file
#   /tv-YYYYMMDD.xmltv.gz    -> LISTINGS_DIR/tv-YYYYMMDD.xmltv.gz as it is, else
#                               LISTINGS_DIR/tv-YYYYMMDD.xml, gzipped on each request
# Anything else, or a day file that is not there, answers 404.
import gzip
import http.server
import os
import re
import sys
import urllib.parse

LISTINGS = os.path.abspath(sys.argv[1])
HERE = os.path.dirname(os.path.abspath(__file__))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        name = os.path.basename(urllib.parse.urlsplit(self.path).path)
        body = None
        if name == "xmltv.dtd":
            path = os.path.join(LISTINGS, name)
            with open(path if os.path.isfile(path) else os.path.join(HERE, name), "rb") as f:
                body = f.read()
        elif re.fullmatch(r"tv-\d{8}\.xmltv\.gz", name):
            ready = os.path.join(LISTINGS, name)
            path = os.path.join(LISTINGS, name[:-len(".xmltv.gz")] + ".xml")
            if os.path.isfile(ready):
                with open(ready, "rb") as f:
                    body = f.read()
            elif os.path.isfile(path):
                with open(path, "rb") as f:
                    body = gzip.compress(f.read())
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
