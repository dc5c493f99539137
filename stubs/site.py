"""Stand-in for the church's web site, on 127.0.0.1 only: its FTP server (Debian's pyftpdlib) and
its sermon web service (SOAP 1.1 at /admin/sermons/newsermon.asmx), one account and one folder.
Accepted sermons are appended to sermons.txt in the folder, a tab-separated line each.

usage: /usr/bin/python3 site.py FOLDER USER PASSWORD FTP_PORT HTTP_PORT [CUT_BYTES]
CUT_BYTES > 0 cuts the first upload of each file short after that many bytes."""
import http.server, os, sys, threading
import xml.etree.ElementTree as ET
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import DTPHandler, FTPHandler
from pyftpdlib.log import logger
from pyftpdlib.servers import FTPServer

folder, user, password, ftp_port, http_port = sys.argv[1:6]
cut_bytes = int(sys.argv[6]) if len(sys.argv) > 6 else 0
sermons = os.path.join(folder, "sermons.txt")
NS = "{http://fenterio.info/}"
FIELDS = ["SermonDate", "DisplayDate", "Title", "Speaker", "Passage", "FileName", "HasMP3", "HasRA"]


class CuttingDTPHandler(DTPHandler):
    cut_files = set()

    def handle_read(self):
        super().handle_read()
        name = self.file_obj.name
        if cut_bytes and name not in self.cut_files and self.tot_bytes_received >= cut_bytes:
            self.cut_files.add(name)
            self._resp = ("426 Cut short by the stand-in; transfer aborted.", logger.warning)
            self.close()

    handle_read_event = handle_read  # DTPHandler reads through its own alias of handle_read.


class SiteFTPHandler(FTPHandler):
    dtp_handler = CuttingDTPHandler

    def ftp_SIZE(self, path):
        # Mono asks SIZE before switching to binary; the size is the same in either mode.
        current_type, self._current_type = self._current_type, "i"
        try:
            return super().ftp_SIZE(path)
        finally:
            self._current_type = current_type


class SermonService(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path.lower() != "/admin/sermons/newsermon.asmx":
            return self.send_error(404)
        body = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        call = body.find(".//" + NS + "UploadAudio")
        data = call.find(NS + "pAudioFileData")
        number = 0
        if call.findtext(NS + "pUserName") == user and call.findtext(NS + "pPassword") == password:
            with open(sermons, "a+", encoding="utf-8") as kept:
                kept.write("\t".join(data.findtext(NS + f) or "" for f in FIELDS) + "\n")
                kept.seek(0)
                number = len(kept.readlines())
        answer = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
                  '<soap:Body><UploadAudioResponse xmlns="http://fenterio.info/"><UploadAudioResult>%d</UploadAudioResult>'
                  '</UploadAudioResponse></soap:Body></soap:Envelope>' % number).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


authorizer = DummyAuthorizer()
authorizer.add_user(user, password, folder, perm="elradfmw")
SiteFTPHandler.authorizer = authorizer
web = http.server.ThreadingHTTPServer(("127.0.0.1", int(http_port)), SermonService)
threading.Thread(target=web.serve_forever, daemon=True).start()
FTPServer(("127.0.0.1", int(ftp_port)), SiteFTPHandler).serve_forever()
