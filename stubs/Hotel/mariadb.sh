#!/bin/bash
# Stand-in infrastructure for the Hotel program: a private MariaDB on loopback for the Hotel
# stand-in (Hotel.exe). Usage: mariadb.sh start|stop. Settings: HOTEL_DATADIR (data folder),
# HOTEL_DB_PORT (port, 3307).
set -e
DATADIR="${HOTEL_DATADIR:-/tmp/lasersol-mariadb}"
PORT="${HOTEL_DB_PORT:-3307}"
case "$1" in
start)
    if [ -S "$DATADIR/mysqld.sock" ] && mariadb-admin --socket="$DATADIR/mysqld.sock" ping >/dev/null 2>&1; then
        echo "MariaDB already running on port $PORT"; exit 0
    fi
    mkdir -p "$DATADIR"
    if [ ! -d "$DATADIR/data/mysql" ]; then
        mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$DATADIR/data" >/dev/null
    fi
    mariadbd --no-defaults --user="$(id -un)" --datadir="$DATADIR/data" --socket="$DATADIR/mysqld.sock" \
        --pid-file="$DATADIR/mysqld.pid" --port="$PORT" --bind-address=127.0.0.1 --skip-grant-tables \
        --skip-name-resolve --character-set-server=utf8mb4 --log-error="$DATADIR/error.log" \
        --sql-mode="STRICT_TRANS_TABLES,NO_BACKSLASH_ESCAPES,NO_ENGINE_SUBSTITUTION" >/dev/null 2>&1 &
    for i in $(seq 1 60); do
        mariadb-admin --socket="$DATADIR/mysqld.sock" ping >/dev/null 2>&1 && { echo "MariaDB running on 127.0.0.1:$PORT"; exit 0; }
        sleep 0.5
    done
    echo "MariaDB did not start; see $DATADIR/error.log" >&2; exit 1
    ;;
stop)
    [ -f "$DATADIR/mysqld.pid" ] && kill "$(cat "$DATADIR/mysqld.pid")" 2>/dev/null || true
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
