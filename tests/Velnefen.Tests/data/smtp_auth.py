"""aiosmtpd that offers AUTH without TLS and takes user/secret only; keeps mail in the maildir given."""
import sys
import time

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult


def authenticate(server, session, envelope, mechanism, auth_data):
    ok = auth_data.login == b"user" and auth_data.password == b"secret"
    return AuthResult(success=ok, handled=False)


controller = Controller(Mailbox(sys.argv[2]), hostname="127.0.0.1", port=int(sys.argv[1]),
                        authenticator=authenticate, auth_require_tls=False)
controller.start()
while True:
    time.sleep(3600)
