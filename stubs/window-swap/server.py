#!/usr/bin/env python3
"""Replacement for the window-swap.com site, which can't be reached from here.

python3 server.py PORT [FOLDER] serves the site's files from FOLDER (default: this folder) on
127.0.0.1: /window, the page as the site shows it once its script has run, for one window picked at
random from the windows in the main chunk; /static/js/, a listing of FOLDER/static/js; its files.
"""
import glob
import html
import os
import random
import re
import sys
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

FOLDER = sys.argv[2] if len(sys.argv) > 2 else os.path.dirname(os.path.abspath(__file__))
SCRIPTS = os.path.join(FOLDER, "static", "js")
WINDOW = re.compile(r'\{id:\d+,url:"(.*?)",location:"(.*?)",author:"(.*?)"\}')


def script(pattern):
    return os.path.basename(sorted(glob.glob(os.path.join(SCRIPTS, pattern)))[0])


class Site(SimpleHTTPRequestHandler):
    def do_GET(self):
        if self.path == "/window":
            runtime, main = script("runtime-main.*.js"), script("main.*.chunk.js")
            with open(os.path.join(SCRIPTS, main), encoding="utf-8") as chunk:
                video, location, author = random.choice(WINDOW.findall(chunk.read()))
            self.send_page(
                '<head><title>WindowSwap</title></head><body><div id="window">'
                f'<iframe src="https://player.vimeo.com/video/{video}?autoplay=1&amp;muted=0"'
                ' allow="autoplay; fullscreen"></iframe></div>'
                f'<p><span id="location"> {location}</span> by <span id="author">{author}</span></p>'
                f'<script src="/static/js/{runtime}"></script><script src="/static/js/{main}"></script></body>')
        elif self.path == "/static/js/":
            rows = "".join(
                f'<tr><td><a href="{html.escape(name)}">{html.escape(name)}</a></td>'
                f'<td>{os.path.getsize(os.path.join(SCRIPTS, name))}</td></tr>\n'
                for name in sorted(os.listdir(SCRIPTS)))
            self.send_page(f"<head><title>/static/js/</title></head><body><table>\n{rows}</table></body>")
        else:
            super().do_GET()

    def send_page(self, page):
        body = f"<html>{page}</html>".encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), partial(Site, directory=FOLDER)).serve_forever()
