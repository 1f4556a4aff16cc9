#!/bin/bash
# Builds the solution and runs the tests, starting what they need: a private MariaDB for the Hotel
# stand-in (its own data folder and port, fresh each run) and the Key Vault stand-in (its
# certificate and host name are set up on this machine by stubs/KeyVault/setup.sh, as root).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export HOTEL_DATADIR="${HOTEL_DATADIR:-$PWD/.testdata/mariadb}"
export HOTEL_DB_PORT="${HOTEL_DB_PORT:-3317}"
export HOTEL_CONNECTION="Server=127.0.0.1;Port=$HOTEL_DB_PORT;User ID=root;Password="
export HOTEL_CONFIGDATABASE=TEST_CONFIG HOTEL_COMPANY=TESTDEMO
export HOTEL_SPOOL="$PWD/.testdata/spool"
dotnet build LaserSol.slnx -nologo -v q
stubs/Hotel/mariadb.sh stop; sleep 1; rm -rf "$HOTEL_DATADIR" "$HOTEL_SPOOL"
stubs/Hotel/mariadb.sh start
stubs/KeyVault/setup.sh start
trap 'stubs/Hotel/mariadb.sh stop; stubs/KeyVault/setup.sh stop' EXIT
dotnet test LaserSol.slnx --no-build -nologo "$@"
