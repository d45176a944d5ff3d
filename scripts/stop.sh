#!/usr/bin/env bash
# Stops what start.sh started.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN="$ROOT/run"
[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop >/dev/null 2>&1
if [ -f "$RUN/fastcgi.pid" ]; then
    kill -- -"$(cat "$RUN/fastcgi.pid")" >/dev/null 2>&1 || kill "$(cat "$RUN/fastcgi.pid")" >/dev/null 2>&1
    rm -f "$RUN/fastcgi.pid"
fi
if [ -f "$RUN/mediswitch.pid" ]; then
    kill "$(cat "$RUN/mediswitch.pid")" >/dev/null 2>&1
    rm -f "$RUN/mediswitch.pid"
fi
if [ -f "$RUN/sms.pid" ]; then
    kill "$(cat "$RUN/sms.pid")" >/dev/null 2>&1
    rm -f "$RUN/sms.pid"
fi
[ -S "$RUN/mysql/mysqld.sock" ] && mysqladmin --socket="$RUN/mysql/mysqld.sock" -uroot shutdown >/dev/null 2>&1
for i in $(seq 30); do
    ss -ltn 2>/dev/null | grep -q '127.0.0.1:9000\|127.0.0.1:8080\|127.0.0.1:3306' || break
    sleep 1
done
exit 0
