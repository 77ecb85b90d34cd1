#!/usr/bin/env python3
"""Stand-in for the mods website, for trying the program locally (standard library only).

Serves <folder>/Mods on 127.0.0.1: GET /mods.json (listing of the zips), GET /refresh
(recomputes the listing), GET /Mods/<path> (the files). Anything else is 404.
"""
import argparse, base64, hashlib, http.server, json, os, urllib.parse, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))


def sha1(data):
    return hashlib.sha1(data).digest()


def make_listing(mods_dir):
    keys, files = {}, {}
    for root, dirs, names in os.walk(mods_dir):
        dirs.sort()
        for name in sorted(names):
            if not name.lower().endswith('.zip'):
                continue
            path = os.path.join(root, name)
            with open(path, 'rb') as f:
                digest = sha1(f.read())
            with zipfile.ZipFile(path) as z:
                inner = {i.filename: base64.b64encode(sha1(z.read(i))).decode()
                         for i in z.infolist() if not i.is_dir()}
            key = digest.hex()
            keys[key] = {'size': os.path.getsize(path), 'mod': int(os.path.getmtime(path)),
                         'hash': base64.b64encode(digest).decode(), 'inner': inner}
            rel_dir = os.path.relpath(root, mods_dir).replace(os.sep, '/')
            txt = os.path.splitext(path)[0] + '.txt'
            desc = open(txt, encoding='utf-8').read() if os.path.isfile(txt) else ''
            files[(rel_dir + '/' if rel_dir != '.' else '') + name] = {
                'dir': '/' + rel_dir if rel_dir != '.' else '', 'file': name, 'desc': desc, 'k': key}
    return json.dumps({'keys': keys, 'files': files}, indent=1).encode()


class Handler(http.server.BaseHTTPRequestHandler):
    def send(self, code, body, ctype='application/octet-stream'):
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = urllib.parse.urlsplit(self.path).path
        mods_dir = self.server.mods_dir
        if path == '/mods.json':
            return self.send(200, self.server.listing, 'application/json')
        if path == '/refresh':
            self.server.listing = make_listing(mods_dir)
            return self.send(200, b'ok', 'text/plain')
        if path.startswith('/Mods/'):
            full = os.path.realpath(os.path.join(mods_dir, urllib.parse.unquote(path[len('/Mods/'):])))
            if full.startswith(mods_dir + os.sep) and os.path.isfile(full):
                with open(full, 'rb') as f:
                    return self.send(200, f.read())
        self.send(404, b'not found', 'text/plain')


def main():
    p = argparse.ArgumentParser(description=__doc__)
    p.add_argument('--port', type=int, default=8080)
    p.add_argument('--folder', default=os.path.join(HERE, 'site'), help='folder holding Mods/')
    a = p.parse_args()
    server = http.server.ThreadingHTTPServer(('127.0.0.1', a.port), Handler)
    server.mods_dir = os.path.realpath(os.path.join(a.folder, 'Mods'))
    server.listing = make_listing(server.mods_dir)
    print(f'Serving {server.mods_dir} on http://127.0.0.1:{a.port}/ (mods.json, refresh, Mods/...)')
    server.serve_forever()


if __name__ == '__main__':
    main()
