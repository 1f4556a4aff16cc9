#!/bin/bash
# Stand-in for Azure Key Vault: the one-time machine steps and the start of the server.
# Makes a local certificate for localhost and kv.localhost, trusted by the system and by Mono,
# puts kv.localhost on loopback, and starts keyvault.py on 127.0.0.1:443 (as root).
# Usage: setup.sh start|stop
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
DIR="${KEYVAULT_DIR:-/tmp/lasersol-keyvault}"
case "$1" in
start)
    mkdir -p "$DIR"
    if [ ! -f "$DIR/cert.pem" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=localhost" \
            -addext "subjectAltName=DNS:localhost,DNS:kv.localhost" -keyout "$DIR/key.pem" -out "$DIR/cert.pem" 2>/dev/null
    fi
    if ! cmp -s "$DIR/cert.pem" /usr/local/share/ca-certificates/lasersol-keyvault.crt; then
        cp "$DIR/cert.pem" /usr/local/share/ca-certificates/lasersol-keyvault.crt
        update-ca-certificates >/dev/null 2>&1
        cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1
    fi
    grep -q "kv.localhost" /etc/hosts || echo "127.0.0.1 kv.localhost" >> /etc/hosts
    pkill -f "$HERE/keyvault.py" 2>/dev/null || true
    nohup python3 "$HERE/keyvault.py" "$DIR/cert.pem" "$DIR/key.pem" > "$DIR/keyvault.log" 2>&1 &
    for i in $(seq 1 40); do
        grep -q listening "$DIR/keyvault.log" 2>/dev/null && { echo "Key Vault stand-in on https://kv.localhost/"; exit 0; }
        sleep 0.25
    done
    cat "$DIR/keyvault.log" >&2; exit 1
    ;;
stop)
    pkill -f "$HERE/keyvault.py" 2>/dev/null || true
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
