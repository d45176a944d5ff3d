#!/usr/bin/env bash
# Installs what is missing, builds the site, and starts MariaDB (a fresh dbo from db/) and the site on http://127.0.0.1:8080.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN="$ROOT/run"
LOG="$ROOT/log"
bash "$ROOT/scripts/install.sh"
bash "$ROOT/scripts/stop.sh"
dotnet build "$ROOT/App.csproj" -nologo -v q
# The files the site wrote (uploads, mails, documents) belong to the database that is made afresh below.
rm -rf "$ROOT/web/upload" "$ROOT/web/App_Data"
mkdir -p "$RUN" "$LOG" "$ROOT/web/upload/temp" "$ROOT/web/App_Data"

# MariaDB: a private data folder, bound to 127.0.0.1, with a fresh database dbo.
if ss -ltn 2>/dev/null | grep -q '127.0.0.1:3306\|\*:3306\|0.0.0.0:3306'; then service mariadb stop >/dev/null 2>&1 || true; fi
rm -rf "$RUN/mysql"
mkdir -p "$RUN/mysql"
chown mysql:mysql "$RUN/mysql"
mysql_install_db --user=mysql --datadir="$RUN/mysql" --auth-root-authentication-method=socket > "$LOG/mariadb-install.log" 2>&1
mysqld_safe --user=mysql --datadir="$RUN/mysql" --socket="$RUN/mysql/mysqld.sock" --pid-file="$RUN/mysql/mysqld.pid" \
    --bind-address=127.0.0.1 --port=3306 --log-error="$RUN/mysql/error.log" > "$LOG/mariadb.log" 2>&1 &
for i in $(seq 60); do mysqladmin --socket="$RUN/mysql/mysqld.sock" ping >/dev/null 2>&1 && break; sleep 1; done
mysql --socket="$RUN/mysql/mysqld.sock" -uroot -e "CREATE DATABASE dbo; CREATE USER 'app'@'127.0.0.1' IDENTIFIED BY 'app'; GRANT ALL ON dbo.* TO 'app'@'127.0.0.1';"
mysql --socket="$RUN/mysql/mysqld.sock" -uroot dbo < "$ROOT/db/schema.sql"
mysql --socket="$RUN/mysql/mysqld.sock" -uroot dbo < "$ROOT/db/seed.sql"

# The claims switch stand-in (Web.config mediswitchUrl).
setsid python3 "$ROOT/stubs/MediSwitch/switch.py" 127.0.0.1 9100 > "$LOG/mediswitch.log" 2>&1 < /dev/null &
echo $! > "$RUN/mediswitch.pid"

# The SMS gateway stand-in (Web.config smsGateway), taking the account of the settings smsU and smsP.
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$ROOT/web/Web.config"; }
setsid python3 "$ROOT/stubs/SMSGateway/gateway.py" 127.0.0.1 9200 "$(setting smsU)" "$(setting smsP)" > "$LOG/sms.log" 2>&1 < /dev/null &
echo $! > "$RUN/sms.pid"

# The site: fastcgi-mono-server4 behind nginx.
find "$ROOT/web/controls/surface" -name '*.ascx' ! -name 'surface*.ascx' -delete 2>/dev/null || true
setsid fastcgi-mono-server4 /applications=/:"$ROOT/web/" /socket=tcp:127.0.0.1:9000 /printlog=True > "$LOG/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
sed -e "s|WEB_ROOT|$ROOT/web|g" -e "s|RUN_DIR|$RUN|g" "$ROOT/scripts/nginx.conf" > "$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf"
for i in $(seq 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/home || true)
    [ "$code" = "200" ] && break
    sleep 1
done
[ "$code" = "200" ] || { echo "the site did not start (last status $code); see log/" >&2; exit 1; }
echo "site on http://127.0.0.1:8080"
