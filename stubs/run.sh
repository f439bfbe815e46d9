#!/usr/bin/env bash
# Start script for the stand-ins: makes a CA with openssl, starts the REST, sign-in and SQL Server
# stand-ins on loopback ports, sets HTTP_PROXY, HTTPS_PROXY, SSL_CERT_FILE, IMPORT_SQL_CONNECTION
# and EWS_MAILBOX_ROOT (unless already set: ./mailbox of the current folder), runs the command it
# is given, and stops what it started. Usage: stubs/run.sh COMMAND [ARGS...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=$(mktemp -d)
pids=()
stop() {
    kill "${pids[@]}" 2>/dev/null || true
    rm -rf "$state"
}
trap stop EXIT

openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=Stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$state/ca.key" -out "$state/ca.pem" 2>/dev/null

start() {  # start NAME SCRIPT ARGS...: runs a stand-in and waits for its port
    local name=$1; shift
    python3 "$here/$1" "$state/$name.port" "${@:2}" &
    pids+=($!)
    for _ in $(seq 100); do [ -s "$state/$name.port" ] && break; sleep 0.1; done
    [ -s "$state/$name.port" ] || { echo "$name stand-in did not start" >&2; exit 1; }
}
start rest rest.py "$here/rest_seed.json"
start signin signin.py "$state/ca.pem" "$state/ca.key"
start sql tds_server.py
rest_port=$(cat "$state/rest.port") signin_port=$(cat "$state/signin.port") sql_port=$(cat "$state/sql.port")

export HTTP_PROXY="http://127.0.0.1:$rest_port"
export HTTPS_PROXY="http://127.0.0.1:$signin_port"
export NO_PROXY=""
export SSL_CERT_FILE="$state/ca.pem"
export IMPORT_SQL_CONNECTION="Data Source=127.0.0.1,$sql_port;Initial Catalog=Connexion_Pelleno;User ID=mobilepmuser;Password=standin;Encrypt=No;TrustServerCertificate=true;Persist Security Info=True;"
export EWS_MAILBOX_ROOT="${EWS_MAILBOX_ROOT:-$PWD/mailbox}"

"$@"
