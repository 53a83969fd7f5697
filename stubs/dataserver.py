#!/usr/bin/env python3
"""Stand-in for drariZa's data server and family library.

Serves the files of a folder on 127.0.0.1, GET and HEAD, 404 for a missing file, and names
itself in the Library-Orgin header of every response, so families come from the same server.
Usage: python3 stubs/dataserver.py <folder> <port>
"""
import functools
import http.server
import sys


class Handler(http.server.SimpleHTTPRequestHandler):
    def end_headers(self):
        self.send_header("Library-Orgin", "127.0.0.1:%d" % self.server.server_port)
        super().end_headers()


folder, port = sys.argv[1], int(sys.argv[2])
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder))
print("Serving %s on http://127.0.0.1:%d/" % (folder, port), flush=True)
server.serve_forever()
