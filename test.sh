#!/usr/bin/env bash
# Installs what the tests need (Debian packages), starts a private MariaDB on 127.0.0.1:3306 and
# the serial stand-in (a socat pty pair with stubs/ptyioctl.c preloaded), builds and runs all
# tests, and stops both again, pass or fail.
set -euo pipefail
cd "$(dirname "$0")"
export PATH="$PATH:/usr/sbin:/sbin"

need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v mariadbd >/dev/null || need="$need mariadb-server mariadb-client"
command -v socat >/dev/null || need="$need socat"
command -v gcc >/dev/null || need="$need gcc libc6-dev"
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

work=$(mktemp -d)
db=$work/db
pids=()
cleanup() {
    mariadb-admin --socket="$db/sock" -uroot shutdown 2>/dev/null || true
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
    rm -rf "$work"
}
trap cleanup EXIT

# MariaDB with the code's own user and the schema that ProjectInformation reads.
mariadb-install-db --user=root --datadir="$db" --auth-root-authentication-method=normal >"$work/install.log" 2>&1 \
    || { cat "$work/install.log"; exit 1; }
mariadbd --user=root --datadir="$db" --socket="$db/sock" --port=3306 --bind-address=127.0.0.1 >"$work/mariadb.log" 2>&1 &
pids+=($!)
for _ in $(seq 60); do mariadb-admin --socket="$db/sock" -uroot ping >/dev/null 2>&1 && break; sleep 1; done
mariadb --socket="$db/sock" -uroot <<'SQL'
CREATE USER 'db_user'@'localhost' IDENTIFIED BY 'YOUR_PASSWORD';
CREATE USER 'db_user'@'%' IDENTIFIED BY 'YOUR_PASSWORD';
GRANT ALL PRIVILEGES ON *.* TO 'db_user'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'db_user'@'%';
SQL
mariadb --socket="$db/sock" -uroot < src/Database/db_ta_p0001.sql

# Serial stand-in: two linked pseudo-terminals; the preloaded library lets Mono open a pty.
gcc -shared -fPIC -o "$work/ptyioctl.so" stubs/ptyioctl.c -ldl
socat pty,raw,echo=0,link="$work/ttyA" pty,raw,echo=0,link="$work/ttyB" &
pids+=($!)
for _ in $(seq 50); do [ -e "$work/ttyA" ] && [ -e "$work/ttyB" ] && break; sleep 0.1; done
export TALVITRA_SERIAL_PORT="$work/ttyA" TALVITRA_SERIAL_PEER="$work/ttyB"

LD_PRELOAD="$work/ptyioctl.so" dotnet test tests/Talvitra.Tests "$@"
