# A stand-in for Google Cloud Storage, for local runs only (no real account, no real Google).
# It answers the JSON API and upload calls that Google.Cloud.Storage.V1 makes (resumable and
# multipart uploads, metadata get/patch, alt=media download, delete, rewrite/copy), the OAuth
# token exchange of a service-account key (dummy token), and GETs of signed URLs and public
# object URLs (/{bucket}/{object}). Signed URLs are checked for expiry only, not for signature.
# Buckets exist implicitly. Objects are kept on disk: DATA/buckets/{bucket}/{object name},
# their metadata in DATA/meta/{bucket}/{quoted name}.json.
# Run with Debian's /usr/bin/python3 (stdlib only): gcs_stub.py [--port 4443] [--data DIR]
import argparse
import base64
import datetime
import gzip
import hashlib
import json
import mimetypes
import os
import re
import shutil
import threading
import time
import uuid
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit

DATA = None
LOCK = threading.Lock()

# CRC32C (Castagnoli), reflected polynomial 0x82F63B78; the client checks it after uploads.
_T = []
for _i in range(256):
    _c = _i
    for _ in range(8):
        _c = (_c >> 1) ^ 0x82F63B78 if _c & 1 else _c >> 1
    _T.append(_c)


def crc32c(path):
    crc = 0xFFFFFFFF
    t = _T
    with open(path, "rb") as f:
        while True:
            chunk = f.read(1 << 20)
            if not chunk:
                break
            for b in chunk:
                crc = t[(crc ^ b) & 0xFF] ^ (crc >> 8)
    return base64.b64encode((crc ^ 0xFFFFFFFF).to_bytes(4, "big")).decode()


def md5(path):
    h = hashlib.md5()
    with open(path, "rb") as f:
        for chunk in iter(lambda: f.read(1 << 20), b""):
            h.update(chunk)
    return base64.b64encode(h.digest()).decode()


def now_iso():
    return datetime.datetime.now(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%S.%fZ")[:-4] + "Z"


def data_path(bucket, name):
    root = os.path.realpath(os.path.join(DATA, "buckets", bucket))
    p = os.path.realpath(os.path.join(root, name))
    if not p.startswith(root + os.sep):
        raise ValueError("bad object name")
    return p


def meta_path(bucket, name):
    return os.path.join(DATA, "meta", quote(bucket, safe=""), quote(name, safe="") + ".json")


def load_meta(bucket, name):
    try:
        with open(meta_path(bucket, name)) as f:
            return json.load(f)
    except (OSError, ValueError):
        return None


def save_object(bucket, name, src_file, content_type, extra=None, hashes=None):
    """Moves src_file into place as the object and writes its metadata; returns the metadata.
    hashes (md5Hash, crc32c) may be given when they are known, as for a copy."""
    dest = data_path(bucket, name)
    os.makedirs(os.path.dirname(dest), exist_ok=True)
    mp = meta_path(bucket, name)
    os.makedirs(os.path.dirname(mp), exist_ok=True)
    stamp = now_iso()
    meta = {
        "kind": "storage#object",
        "name": name,
        "bucket": bucket,
        "generation": str(time.time_ns() // 1000),
        "metageneration": "1",
        "contentType": content_type or mimetypes.guess_type(name)[0] or "application/octet-stream",
        "size": str(os.path.getsize(src_file)),
        "md5Hash": hashes["md5Hash"] if hashes else md5(src_file),
        "crc32c": hashes["crc32c"] if hashes else crc32c(src_file),
        "storageClass": "STANDARD",
        "timeCreated": stamp,
        "updated": stamp,
    }
    for k, v in (extra or {}).items():
        if k in ("metadata", "cacheControl", "contentDisposition", "contentEncoding", "contentLanguage"):
            meta[k] = v
    with LOCK:
        os.replace(src_file, dest)
        with open(mp, "w") as f:
            json.dump(meta, f)
    return meta


def resource(meta, base):
    r = dict(meta)
    qn = quote(meta["name"], safe="")
    r["id"] = "%s/%s/%s" % (meta["bucket"], meta["name"], meta["generation"])
    r["etag"] = meta["md5Hash"]
    r["selfLink"] = "%s/storage/v1/b/%s/o/%s" % (base, meta["bucket"], qn)
    r["mediaLink"] = "%s/download/storage/v1/b/%s/o/%s?generation=%s&alt=media" % (
        base, meta["bucket"], qn, meta["generation"])
    return r


def tmp_file():
    d = os.path.join(DATA, "tmp")
    os.makedirs(d, exist_ok=True)
    return os.path.join(d, uuid.uuid4().hex)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "gcs-stand-in"

    def log_message(self, fmt, *args):
        print("%s %s" % (self.log_date_time_string(), fmt % args), flush=True)

    # ---------- helpers
    def base(self):
        return "http://%s" % (self.headers.get("Host") or "127.0.0.1")

    def gzipped(self):
        return (self.headers.get("Content-Encoding") or "").lower() == "gzip"

    def body(self):
        n = int(self.headers.get("Content-Length") or 0)
        data = self.rfile.read(n) if n else b""
        return gzip.decompress(data) if data and self.gzipped() else data

    def body_to_file(self, path, mode="wb"):
        if self.gzipped():
            with open(path, mode) as f:
                f.write(self.body())
            return
        n = int(self.headers.get("Content-Length") or 0)
        with open(path, mode) as f:
            while n > 0:
                chunk = self.rfile.read(min(n, 1 << 20))
                if not chunk:
                    break
                f.write(chunk)
                n -= len(chunk)

    def send(self, code, obj=None, headers=None, raw=None, ctype="application/json; charset=UTF-8"):
        data = raw if raw is not None else (json.dumps(obj).encode() if obj is not None else b"")
        self.send_response(code)
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        if data or code not in (204, 304):
            self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if data and self.command != "HEAD":
            self.wfile.write(data)

    def error(self, code, msg):
        self.send(code, {"error": {"code": code, "message": msg, "errors": [{"message": msg, "reason": "notFound" if code == 404 else "invalid"}]}})

    def send_file(self, meta):
        path = data_path(meta["bucket"], meta["name"])
        size = os.path.getsize(path)
        start, end, code = 0, size - 1, 200
        m = re.match(r"bytes=(\d*)-(\d*)$", self.headers.get("Range") or "")
        if m and size > 0:
            if m.group(1):
                start = int(m.group(1))
                end = min(int(m.group(2)), size - 1) if m.group(2) else size - 1
            else:
                start = max(0, size - int(m.group(2)))
            code = 206
        length = max(0, end - start + 1)
        self.send_response(code)
        self.send_header("Content-Type", meta.get("contentType") or "application/octet-stream")
        self.send_header("Content-Length", str(length))
        if code == 206:
            self.send_header("Content-Range", "bytes %d-%d/%d" % (start, end, size))
        else:
            self.send_header("x-goog-hash", "crc32c=%s,md5=%s" % (meta["crc32c"], meta["md5Hash"]))
        self.send_header("x-goog-generation", meta["generation"])
        self.end_headers()
        if self.command == "HEAD":
            return
        with open(path, "rb") as f:
            f.seek(start)
            while length > 0:
                chunk = f.read(min(length, 1 << 20))
                if not chunk:
                    break
                self.wfile.write(chunk)
                length -= len(chunk)

    # ---------- routing
    def route(self):
        u = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(u.query, keep_blank_values=True).items()}
        parts = u.path.split("/")[1:]  # raw (still percent-encoded) segments
        return u, q, parts

    def do_GET(self):
        u, q, parts = self.route()
        # JSON API: /storage/v1/b/{b}/o/{o}  and /download/storage/v1/b/{b}/o/{o}
        if parts[:1] == ["download"]:
            parts = parts[1:]
            q["alt"] = "media"
        if parts[:3] == ["storage", "v1", "b"] and len(parts) >= 6 and parts[4] == "o":
            bucket, name = unquote(parts[3]), unquote("/".join(parts[5:]))
            meta = load_meta(bucket, name)
            if meta is None:
                return self.error(404, "No such object: %s/%s" % (bucket, name))
            if q.get("alt") == "media":
                return self.send_file(meta)
            return self.send(200, resource(meta, self.base()))
        if parts[:3] == ["storage", "v1", "b"] and len(parts) == 4:
            return self.send(200, {"kind": "storage#bucket", "name": unquote(parts[3]), "id": unquote(parts[3])})
        # Signed URL (/{bucket}/{object}?X-Goog-...) or public object URL (/{bucket}/{object})
        if len(parts) >= 2 and parts[0] and parts[1]:
            if "X-Goog-Date" in q and "X-Goog-Expires" in q:
                try:
                    signed = datetime.datetime.strptime(q["X-Goog-Date"], "%Y%m%dT%H%M%SZ").replace(tzinfo=datetime.timezone.utc)
                    expires = signed + datetime.timedelta(seconds=int(q["X-Goog-Expires"]))
                except ValueError:
                    return self.send(400, raw=b"<Error><Code>InvalidArgument</Code></Error>", ctype="application/xml")
                if datetime.datetime.now(datetime.timezone.utc) > expires:
                    return self.send(400, raw=b"<Error><Code>ExpiredToken</Code><Message>Invalid argument.</Message><Details>Request has expired</Details></Error>", ctype="application/xml")
            bucket, name = unquote(parts[0]), unquote("/".join(parts[1:]))
            meta = load_meta(bucket, name)
            if meta is None:
                return self.send(404, raw=b"<Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message></Error>", ctype="application/xml")
            return self.send_file(meta)
        return self.error(404, "Not Found")

    do_HEAD = do_GET

    def do_DELETE(self):
        u, q, parts = self.route()
        if parts[:3] == ["storage", "v1", "b"] and len(parts) >= 6 and parts[4] == "o":
            bucket, name = unquote(parts[3]), unquote("/".join(parts[5:]))
            if load_meta(bucket, name) is None:
                return self.error(404, "No such object: %s/%s" % (bucket, name))
            with LOCK:
                os.remove(meta_path(bucket, name))
                try:
                    os.remove(data_path(bucket, name))
                except OSError:
                    pass
            return self.send(204)
        if parts[:1] == ["upload"] and "upload_id" in q:  # cancel a resumable session
            for ext in (".json", ".part"):
                try:
                    os.remove(os.path.join(DATA, "uploads", q["upload_id"] + ext))
                except OSError:
                    pass
            return self.send(499)
        return self.error(404, "Not Found")

    def do_PATCH(self):
        u, q, parts = self.route()
        if parts[:3] == ["storage", "v1", "b"] and len(parts) >= 6 and parts[4] == "o":
            bucket, name = unquote(parts[3]), unquote("/".join(parts[5:]))
            meta = load_meta(bucket, name)
            if meta is None:
                return self.error(404, "No such object: %s/%s" % (bucket, name))
            patch = json.loads(self.body() or b"{}")
            for k in ("contentType", "metadata", "cacheControl", "contentDisposition", "contentEncoding", "contentLanguage"):
                if k in patch:
                    meta[k] = patch[k]
            meta["metageneration"] = str(int(meta["metageneration"]) + 1)
            meta["updated"] = now_iso()
            with LOCK, open(meta_path(bucket, name), "w") as f:
                json.dump(meta, f)
            return self.send(200, resource(meta, self.base()))
        return self.error(404, "Not Found")

    def do_POST(self):
        u, q, parts = self.route()
        if u.path == "/token":  # OAuth2 token exchange for the throwaway service-account key
            self.body()
            return self.send(200, {"access_token": "stand-in-token", "token_type": "Bearer", "expires_in": 3600})
        # Upload: /upload/storage/v1/b/{bucket}/o?uploadType=...
        if parts[:4] == ["upload", "storage", "v1", "b"] and len(parts) == 6 and parts[5] == "o":
            bucket = unquote(parts[4])
            kind = q.get("uploadType")
            if kind == "resumable":
                meta = json.loads(self.body() or b"{}")
                name = meta.get("name") or q.get("name")
                if not name:
                    return self.error(400, "Required: name")
                upload_id = uuid.uuid4().hex
                d = os.path.join(DATA, "uploads")
                os.makedirs(d, exist_ok=True)
                meta["contentType"] = meta.get("contentType") or self.headers.get("X-Upload-Content-Type")
                with open(os.path.join(d, upload_id + ".json"), "w") as f:
                    json.dump({"bucket": bucket, "name": name, "meta": meta}, f)
                open(os.path.join(d, upload_id + ".part"), "wb").close()
                loc = "%s/upload/storage/v1/b/%s/o?uploadType=resumable&upload_id=%s" % (self.base(), parts[4], upload_id)
                return self.send(200, raw=b"", headers={"Location": loc})
            if kind == "multipart":
                ctype = self.headers.get("Content-Type", "")
                msg = BytesParser(policy=HTTP).parsebytes(b"Content-Type: " + ctype.encode() + b"\r\n\r\n" + self.body())
                items = list(msg.iter_parts())
                if len(items) < 2:
                    return self.error(400, "multipart body needs metadata and media")
                meta = json.loads(items[0].get_payload(decode=True) or b"{}")
                name = meta.get("name") or q.get("name")
                if not name:
                    return self.error(400, "Required: name")
                t = tmp_file()
                with open(t, "wb") as f:
                    f.write(items[1].get_payload(decode=True) or b"")
                saved = save_object(bucket, name, t, meta.get("contentType") or items[1].get_content_type(), meta)
                return self.send(200, resource(saved, self.base()))
            if kind == "media":
                name = q.get("name")
                if not name:
                    return self.error(400, "Required: name")
                t = tmp_file()
                self.body_to_file(t)
                saved = save_object(bucket, name, t, self.headers.get("Content-Type"))
                return self.send(200, resource(saved, self.base()))
            return self.error(400, "Unsupported uploadType")
        # Copy: /storage/v1/b/{sb}/o/{so}/rewriteTo/b/{db}/o/{do} (and copyTo)
        if parts[:3] == ["storage", "v1", "b"] and len(parts) >= 10 and parts[4] == "o":
            try:
                i = max(i for i, p in enumerate(parts) if p in ("rewriteTo", "copyTo"))
            except ValueError:
                return self.error(404, "Not Found")
            verb = parts[i]
            sb, sn = unquote(parts[3]), unquote("/".join(parts[5:i]))
            db, dn = unquote(parts[i + 2]), unquote("/".join(parts[i + 4:]))
            body = json.loads(self.body() or b"{}")
            src = load_meta(sb, sn)
            if src is None:
                return self.error(404, "No such object: %s/%s" % (sb, sn))
            t = tmp_file()
            shutil.copyfile(data_path(sb, sn), t)
            extra = {k: v for k, v in src.items()}
            extra.update(body)
            saved = save_object(db, dn, t, body.get("contentType") or src.get("contentType"), extra, src)
            res = resource(saved, self.base())
            if verb == "copyTo":
                return self.send(200, res)
            return self.send(200, {"kind": "storage#rewriteResponse", "totalBytesRewritten": saved["size"],
                                   "objectSize": saved["size"], "done": True, "resource": res})
        return self.error(404, "Not Found")

    def do_PUT(self):
        u, q, parts = self.route()
        if parts[:1] == ["upload"] and "upload_id" in q:
            d = os.path.join(DATA, "uploads")
            info_path = os.path.join(d, q["upload_id"] + ".json")
            part = os.path.join(d, q["upload_id"] + ".part")
            try:
                with open(info_path) as f:
                    info = json.load(f)
            except OSError:
                return self.error(404, "No such upload session")
            # Content-Range: "bytes a-b/total", "bytes a-b/*", "bytes */total" or "bytes */*"
            cr = self.headers.get("Content-Range") or ""
            m = re.match(r"bytes (\*|(\d+)-(\d+))/(\*|\d+)$", cr)
            if m is None and not cr:
                self.body_to_file(part, "wb")
                total = os.path.getsize(part)
            elif m is None:
                return self.error(400, "Bad Content-Range")
            else:
                if m.group(2) is not None:
                    start = int(m.group(2))
                    have = os.path.getsize(part)
                    if start > have:
                        return self.error(400, "Gap in resumable upload")
                    with open(part, "r+b") as f:
                        f.truncate(start)
                    self.body_to_file(part, "ab")
                else:
                    self.body()
                total = None if m.group(4) == "*" else int(m.group(4))
            have = os.path.getsize(part)
            if total is not None and have >= total:
                meta = info["meta"]
                saved = save_object(info["bucket"], info["name"], part, meta.get("contentType"), meta)
                os.remove(info_path)
                return self.send(200, resource(saved, self.base()))
            headers = {"Range": "bytes=0-%d" % (have - 1)} if have else {}
            return self.send(308, raw=b"", headers=headers, ctype="text/plain")
        return self.error(404, "Not Found")


def main():
    global DATA
    ap = argparse.ArgumentParser()
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=4443)
    ap.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", ".stubdata", "gcs"))
    a = ap.parse_args()
    DATA = os.path.abspath(a.data)
    os.makedirs(DATA, exist_ok=True)
    ThreadingHTTPServer.request_queue_size = 64
    srv = ThreadingHTTPServer((a.host, a.port), Handler)
    srv.daemon_threads = True
    print("GCS stand-in on http://%s:%d, data in %s" % (a.host, a.port, DATA), flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
