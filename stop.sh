#!/usr/bin/env bash
# Stops what start.sh started.
cd "$(dirname "$0")"
export RUN_DIR=${RUN_DIR:-$PWD/run}
[ -f "$RUN_DIR/nginx.pid" ] && kill "$(cat "$RUN_DIR/nginx.pid")" 2>/dev/null
[ -f "$RUN_DIR/fastcgi.pid" ] && kill "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null
rm -f "$RUN_DIR/nginx.pid" "$RUN_DIR/fastcgi.pid"
stubs/SqlServer/stop.sh 2>/dev/null
exit 0
