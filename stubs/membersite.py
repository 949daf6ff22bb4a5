#!/usr/bin/env python3
"""Stand-in for the member site, written from WebGSComm's side (the real site can't be had here).

Usage: python3 membersite.py PORT   (binds 127.0.0.1:PORT; accounts in membersite.json beside it)

It does the site's work for WebGSComm: checks passwords and codes, asks the challenges, lists the
attraction accounts and hands out launch passwords. Every code is made fresh at random and printed
on this console where the OTP token, the mail or the phone would show it.
"""
import html
import json
import os
import random
import secrets
import string
import struct
import sys
import threading
import time
import zlib
from http.cookies import SimpleCookie
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

ACCOUNTS = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "membersite.json"), encoding="utf-8"))
IVR_CALL_SECONDS = 3
lock = threading.Lock()
print_lock = threading.Lock()
sessions = {}      # SID -> {"id", "state": "pending" | "ok", "code", "call_done"}
saved_auth = set()  # authstate cookies given with SaveAuthState: no captcha again for them
otp_codes = {}


def say(line):
    with print_lock:
        print(line, flush=True)


def digits(n):
    return "".join(random.choice(string.digits) for _ in range(n))


def otp_token():
    """The OTP token: a new code for each OTP account every 30 seconds."""
    while True:
        with lock:
            for gid, account in ACCOUNTS.items():
                if account.get("otp"):
                    otp_codes[gid] = digits(6)
                    say("[OTP token %s] %s" % (gid, otp_codes[gid]))
        time.sleep(30)


def plain_png(width=120, height=40):
    rows = b"".join(b"\0" + b"\xe0\xe0\xe0" * width for _ in range(height))
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


LOGIN_FORM = '<form method="post" action="login"><input name="id"><input name="password" type="password"><input name="otp"></form>'


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass

    def page(self, body, cookies=None, content=None, ctype="text/html; charset=utf-8"):
        data = content if content is not None else (
            '<html><head><meta charset="utf-8"><title>会員サイト</title></head><body>%s</body></html>' % body).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        for name, value in (cookies or {}).items():
            self.send_header("Set-Cookie", "%s=%s; Path=/" % (name, value))
        self.end_headers()
        self.wfile.write(data)

    def error(self, message):
        self.page('<p class="error">%s</p>%s' % (html.escape(message), LOGIN_FORM))

    def cookie(self, name):
        jar = SimpleCookie(self.headers.get("Cookie", ""))
        return jar[name].value if name in jar else None

    def form(self):
        length = int(self.headers.get("Content-Length") or 0)
        fields = parse_qs(self.rfile.read(length).decode("utf-8"))
        return {k: v[0] for k, v in fields.items()}

    def session(self, state="ok"):
        s = sessions.get(self.cookie("SID"))
        return s if s and s["state"] == state else None

    def welcome(self, s, cookies=None):
        s["state"] = "ok"
        say("[site] %s logged in" % s["id"])
        self.page('<p class="member">ようこそ %s さん</p>' % html.escape(s["id"]), cookies)

    def ask(self, s, kind, cookies):
        if kind == "idlock":
            s["code"] = digits(6)
            say("[mail to %s] IDロック解除の認証コード: %s" % (s["id"], s["code"]))
            body = '<form method="post" action="auth/idlock"><p>登録メールアドレスに認証コードを送信しました。</p><input name="code"></form>'
        elif kind == "captcha":
            s["code"] = "".join(random.choice(string.ascii_uppercase) for _ in range(5))
            say("[captcha for %s] 画像の文字: %s" % (s["id"], s["code"]))
            body = ('<form method="post" action="auth/captcha"><img class="captcha" src="captcha.png?n=%s">'
                    '<input name="text"><input type="checkbox" name="save" value="1"></form>' % secrets.token_hex(4))
        else:
            s["code"] = digits(4)
            body = ('<form method="post" action="auth/ivr"><p>発信後、認証コード <span class="authcode">%s</span> '
                    'を入力してください。</p></form>' % s["code"])
        self.page(body, cookies)

    def do_GET(self):
        path = urlsplit(self.path).path
        with lock:
            if path == "/captcha.png" and self.session("pending"):
                return self.page(None, content=plain_png(), ctype="image/png")
            if path == "/auth/ivr":
                s = self.session("pending")
                if s and s.get("call_done") and time.time() >= s["call_done"]:
                    say("[phone] %s: 認証コード %s の入力を確認しました" % (s["id"], s["code"]))
                    return self.welcome(s)
                if s and s.get("call_done"):
                    return self.page('<p class="calling">発信中です</p>')
                return self.error("電話認証を開始してください。")
            if path == "/attractions":
                s = self.session()
                if not s:
                    return self.error("ログインしてください。")
                rows = "".join(
                    '<tr class="attraction"><td class="id">%s</td><td class="internal">%s</td><td class="name">%s</td>'
                    '<td class="expiry">%s</td></tr>' % tuple(html.escape(a[k]) for k in ("id", "internalId", "name", "expiry"))
                    for a in ACCOUNTS[s["id"]]["attractions"])
                return self.page("<table>%s</table>" % rows)
        self.send_error(404)

    def do_POST(self):
        path = urlsplit(self.path).path
        f = self.form()
        with lock:
            if path == "/login":
                account = ACCOUNTS.get(f.get("id", ""))
                if not account or account["password"] != f.get("password"):
                    return self.error("ガンホーIDまたはパスワードが正しくありません。")
                if account.get("otp") and f.get("otp") != otp_codes.get(f["id"]):
                    return self.error("ワンタイムパスワードが正しくありません。")
                sid = secrets.token_hex(16)
                s = sessions[sid] = {"id": f["id"], "state": "pending"}
                kind = account.get("challenge")
                if kind == "captcha" and self.cookie("authstate") in saved_auth:
                    kind = None
                return self.ask(s, kind, {"SID": sid}) if kind else self.welcome(s, {"SID": sid})
            if path == "/logout":
                s = sessions.pop(self.cookie("SID"), None)
                if s:
                    say("[site] %s logged out" % s["id"])
                return self.page(LOGIN_FORM)
            if path == "/launch":
                s = self.session()
                if not s:
                    return self.error("ログインしてください。")
                found = [a for a in ACCOUNTS[s["id"]]["attractions"] if a["internalId"] == f.get("internalId")]
                if not found:
                    return self.error("指定されたアトラクションIDは存在しません。")
                password = secrets.token_urlsafe(12)
                say("[launch %s %s] password: %s" % (found[0]["id"], f.get("world"), password))
                return self.page('<p class="password">%s</p>' % html.escape(password))
            s = self.session("pending")
            if not s:
                return self.error("ログインしてください。")
            if path == "/auth/idlock":
                if f.get("code") != s["code"]:
                    return self.error("認証コードが正しくありません。")
                return self.welcome(s)
            if path == "/auth/captcha":
                if f.get("text", "").upper() != s["code"]:
                    return self.error("画像認証の文字が正しくありません。")
                if f.get("save") == "1":
                    state = secrets.token_hex(16)
                    saved_auth.add(state)
                    return self.welcome(s, {"authstate": state})
                return self.welcome(s)
            if path == "/auth/ivr":
                s["call_done"] = time.time() + IVR_CALL_SECONDS
                say("[phone] %s に発信しました。%d秒後に完了します" % (s["id"], IVR_CALL_SECONDS))
                return self.page('<p class="calling">発信中です</p>')
            self.send_error(404)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    threading.Thread(target=otp_token, daemon=True).start()
    say("[site] member site stand-in on http://127.0.0.1:%d/" % server.server_address[1])
    server.serve_forever()
