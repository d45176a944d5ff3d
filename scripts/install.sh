#!/usr/bin/env bash
# Installs what the site needs and is missing: Debian packages, and the client libraries from npm into web/lib.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
PKGS="mono-complete mono-fastcgi-server4 nginx-light mariadb-server wkhtmltopdf libgdiplus curl iproute2"
missing=""
for p in $PKGS; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q $missing
fi
if [ ! -f "$ROOT/web/lib/jquery/jquery.min.js" ] || [ ! -f "$ROOT/web/lib/bootstrap/js/bootstrap.min.js" ] || [ ! -f "$ROOT/web/lib/font-awesome/css/font-awesome.min.css" ] || [ ! -f "$ROOT/web/lib/bootstrap-datepicker/js/bootstrap-datepicker.min.js" ]; then
    tmp=$(mktemp -d)
    (cd "$tmp" && npm init -y >/dev/null && npm install --no-audit --no-fund jquery@3 bootstrap@3 font-awesome@4 bootstrap-datepicker@1 >/dev/null)
    mkdir -p "$ROOT/web/lib/jquery" "$ROOT/web/lib/bootstrap" "$ROOT/web/lib/font-awesome" "$ROOT/web/lib/bootstrap-datepicker"
    cp "$tmp/node_modules/jquery/dist/jquery.min.js" "$ROOT/web/lib/jquery/"
    cp -r "$tmp/node_modules/bootstrap/dist/." "$ROOT/web/lib/bootstrap/"
    cp -r "$tmp/node_modules/font-awesome/css" "$tmp/node_modules/font-awesome/fonts" "$ROOT/web/lib/font-awesome/"
    cp -r "$tmp/node_modules/bootstrap-datepicker/dist/js" "$tmp/node_modules/bootstrap-datepicker/dist/css" "$ROOT/web/lib/bootstrap-datepicker/"
    rm -rf "$tmp"
fi
