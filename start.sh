#!/usr/bin/env bash
# Starts the program on 127.0.0.1: the stand-in SQL Server (stubs/SqlServer, MariaDB behind it),
# the web root under mono-fastcgi-server4, and nginx in front of it; prints the URL.
# Settings: PORT (8080), FCGI_PORT (9000), RUN_DIR (./run: logs, pids, the database files).
set -euo pipefail
cd "$(dirname "$0")"
export RUN_DIR=${RUN_DIR:-$PWD/run} PORT=${PORT:-8080} FCGI_PORT=${FCGI_PORT:-9000} MONO_IOMAP=all
mkdir -p "$RUN_DIR/nginx-tmp" "$RUN_DIR/tmp"
[ -f web/bin/Nature.Web.dll ] || dotnet build Nature.sln -nologo -v q
stubs/SqlServer/start.sh
TMPDIR="$RUN_DIR/tmp" nohup fastcgi-mono-server4 --applications=/:"$PWD/web" --socket=tcp:127.0.0.1:"$FCGI_PORT" \
  > "$RUN_DIR/fastcgi.log" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"
sed -e "s|@RUN@|$RUN_DIR|g" -e "s|@ROOT@|$PWD/web|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI@|$FCGI_PORT|g" \
  nginx.conf.in > "$RUN_DIR/nginx.conf"
nginx -c "$RUN_DIR/nginx.conf"
# The first request runs the program's start (Global.asax: the database is made or upgraded).
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' -m 300 "http://127.0.0.1:$PORT/Global.asax" || true)
  [ "$code" != "000" ] && [ "$code" != "502" ] && break
  sleep 1
done
echo "http://127.0.0.1:$PORT/"
