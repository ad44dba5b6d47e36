#!/usr/bin/env python3
"""Licence server stand-in: the other end of LicenceManageServiceService. It answers every call
(getLicenceInfo) with a SOAP fault that refuses the licence, as a licence server stand-in always does.
Usage: python3 server.py <loopback address> <port>"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

FAULT = ('<?xml version="1.0" encoding="utf-8"?>'
         '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body><soap:Fault>'
         '<faultcode>soap:Server</faultcode><faultstring>licence refused</faultstring><detail/>'
         '</soap:Fault></soap:Body></soap:Envelope>').encode()


class Refuse(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length", 0)))
        self.send_response(500)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(FAULT)))
        self.end_headers()
        self.wfile.write(FAULT)


if __name__ == "__main__":
    HTTPServer((sys.argv[1], int(sys.argv[2])), Refuse).serve_forever()
