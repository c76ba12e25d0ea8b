#!/bin/bash
# Stops the stand-in for SQL Server that start.sh started: the TDS listener, then MariaDB.
DIR="$(cd "$(dirname "$0")" && pwd)"
RUN_DIR="${RUN_DIR:-$(cd "$DIR/../.." && pwd)/run}"
for name in sqlserver mariadb; do
    f="$RUN_DIR/$name.pid"
    [ -f "$f" ] || continue
    pid="$(cat "$f")"
    kill "$pid" 2>/dev/null
    for i in $(seq 1 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    rm -f "$f"
done
exit 0
