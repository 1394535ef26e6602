"""Test SMTP server for FentaDex's e-mail and SMS tests (not shipped): aiosmtpd on 127.0.0.1:25 offering STARTTLS,
delivering each message into WORKDIR/maildir. It runs until its standard input closes.
Usage: /usr/bin/python3 smtp_server.py WORKDIR"""
import os
import ssl
import subprocess
import sys

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox

work = sys.argv[1]
cert, key = os.path.join(work, "cert.pem"), os.path.join(work, "key.pem")
subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=localhost",
                "-keyout", key, "-out", cert], check=True, capture_output=True)
# Mono's SmtpClient completes the STARTTLS handshake only when the context allows its older ciphers and versions.
context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.minimum_version = ssl.TLSVersion.TLSv1
context.load_cert_chain(cert, key)
controller = Controller(Mailbox(os.path.join(work, "maildir")), hostname="127.0.0.1", port=25,
                        tls_context=context, require_starttls=True)
controller.start()
print("ready", flush=True)
sys.stdin.read()
controller.stop()
