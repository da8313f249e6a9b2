# A stand-in SMTP server for local runs only (no mail leaves the machine). It speaks SMTP with
# implicit TLS (like port 465) through Debian's python3-aiosmtpd, accepts any AUTH PLAIN/LOGIN
# user and password, and writes each message it is given as a .eml file into the mail folder
# (default .stubdata/mail/), named "<UTC time>_<first recipient>.eml", with X-Envelope-From and
# X-Envelope-To headers added on top.
# Run with Debian's /usr/bin/python3: smtp_stub.py --cert CERT --key KEY [--port 4650] [--mail DIR]
import argparse
import asyncio
import datetime
import logging
import os
import re
import ssl
import uuid

from aiosmtpd.smtp import SMTP, AuthResult

# aiosmtpd logs a deprecation notice on every AUTH; only its errors are of use here.
logging.getLogger("mail.log").setLevel(logging.ERROR)


class SaveToFolder:
    def __init__(self, folder):
        self.folder = folder

    async def handle_DATA(self, server, session, envelope):
        stamp = datetime.datetime.now(datetime.timezone.utc).strftime("%Y%m%d-%H%M%S-%f")
        first = re.sub(r"[^A-Za-z0-9@._+-]", "_", (envelope.rcpt_tos or ["nobody"])[0])
        name = "%s_%s.eml" % (stamp, first)
        head = "X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))
        tmp = os.path.join(self.folder, ".%s.tmp" % uuid.uuid4().hex)
        with open(tmp, "wb") as f:
            f.write(head.encode())
            f.write(envelope.original_content or envelope.content)
        os.replace(tmp, os.path.join(self.folder, name))
        print("saved %s" % name, flush=True)
        return "250 Message accepted for delivery"


def accept_any_login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True)


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=4650)
    ap.add_argument("--cert", required=True)
    ap.add_argument("--key", required=True)
    ap.add_argument("--mail", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", ".stubdata", "mail"))
    a = ap.parse_args()
    folder = os.path.abspath(a.mail)
    os.makedirs(folder, exist_ok=True)

    ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    ctx.load_cert_chain(a.cert, a.key)
    handler = SaveToFolder(folder)

    def factory():
        # The whole connection is already TLS, so AUTH is offered without STARTTLS.
        return SMTP(handler, hostname="localhost", authenticator=accept_any_login,
                    auth_required=False, auth_require_tls=False, data_size_limit=100 * 1024 * 1024)

    loop = asyncio.new_event_loop()
    asyncio.set_event_loop(loop)
    server = loop.run_until_complete(loop.create_server(factory, a.host, a.port, ssl=ctx))
    print("SMTP stand-in on %s:%d (implicit TLS), mail in %s" % (a.host, a.port, folder), flush=True)
    try:
        loop.run_forever()
    finally:
        server.close()


if __name__ == "__main__":
    main()
