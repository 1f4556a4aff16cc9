#!/bin/bash
# Starts or stops the Hotel stand-in: its MariaDB (mariadb.sh) and the server process Hotel.exe,
# run through a copy of the mono runtime named "Hotel", so that the process is named as LaserSol
# expects. Usage: hotel.sh start|stop. HOTEL_BIN: the folder of Hotel.exe.
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
BIN="${HOTEL_BIN:-$HERE/bin/Debug/net48}"
case "$1" in
start)
    "$HERE/mariadb.sh" start
    if pgrep -x Hotel >/dev/null; then echo "Hotel already running"; exit 0; fi
    cp "$(readlink -f "$(command -v mono)")" "$BIN/Hotel"
    cd "$BIN" && MONO_IOMAP=all nohup ./Hotel Hotel.exe > "$BIN/hotel.log" 2>&1 &
    for i in $(seq 1 60); do
        grep -q "ready" "$BIN/hotel.log" 2>/dev/null && { cat "$BIN/hotel.log"; exit 0; }
        pgrep -x Hotel >/dev/null || { cat "$BIN/hotel.log"; exit 1; }
        sleep 0.5
    done
    echo "Hotel did not start" >&2; exit 1
    ;;
stop)
    pkill -x Hotel || true
    "$HERE/mariadb.sh" stop
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
