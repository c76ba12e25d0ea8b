#!/bin/bash
# Starts the stand-in for SQL Server: MariaDB on a data folder of its own, then the TDS listener
# on 127.0.0.1:1433 that hands every statement to it. Returns once port 1433 accepts.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
RUN_DIR="${RUN_DIR:-$(cd "$DIR/../.." && pwd)/run}"
mkdir -p "$RUN_DIR"
RUN_DIR="$(cd "$RUN_DIR" && pwd)"
DATA="$RUN_DIR/mariadb"
SOCK="$RUN_DIR/mariadb.sock"

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

if ! running "$RUN_DIR/mariadb.pid"; then
    if [ ! -d "$DATA/mysql" ]; then
        mkdir -p "$DATA"
        mariadb-install-db --no-defaults --datadir="$DATA" --user=root \
            --auth-root-authentication-method=normal --skip-test-db > "$RUN_DIR/mariadb-install.log" 2>&1
    fi
    mariadbd --no-defaults --user=root --datadir="$DATA" --socket="$SOCK" \
        --pid-file="$RUN_DIR/mariadb.pid" --bind-address=127.0.0.1 --port=3307 --max-allowed-packet=256M \
        --lower-case-table-names=1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
        --sql-mode="STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION,NO_BACKSLASH_ESCAPES" \
        --log-error="$RUN_DIR/mariadb.log" > /dev/null 2>&1 &
    for i in $(seq 1 60); do
        mariadb --no-defaults -S "$SOCK" -uroot -e "select 1" > /dev/null 2>&1 && break
        sleep 0.5
    done
fi
mariadb --no-defaults -S "$SOCK" -uroot -e "CREATE DATABASE IF NOT EXISTS Nature"

if ! running "$RUN_DIR/sqlserver.pid"; then
    DLL="$DIR/bin/Release/net10.0/SqlServer.dll"
    if [ ! -f "$DLL" ] || [ -n "$(find "$DIR" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$DLL")" ]; then
        dotnet build "$DIR/SqlServer.csproj" -c Release > "$RUN_DIR/sqlserver-build.log" 2>&1 || { cat "$RUN_DIR/sqlserver-build.log"; exit 1; }
    fi
    nohup dotnet "$DLL" "Server=$SOCK;Protocol=Unix;User ID=root" > "$RUN_DIR/sqlserver.log" 2>&1 &
    echo $! > "$RUN_DIR/sqlserver.pid"
fi
for i in $(seq 1 60); do
    (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && exit 0
    sleep 0.5
done
echo "SQL Server stand-in did not start, see $RUN_DIR/sqlserver.log" >&2
exit 1
