#!/usr/bin/env bash
# Starts the program on the stand-ins: the SQL Server stand-in with the registry schema on port
# 14330, the control and catvals files made from their scripts, and the program itself with Mono,
# all in build/run (made anew each time). Run it after the build (make start does both).
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
run="$top/build/run"
rm -rf "$run" && mkdir -p "$run"
sqlite3 "$run/control.db" < "$top/TaldaDor/Database/sql/control.sql"
sqlite3 "$run/catvals.db" < "$top/TaldaDor/Database/sql/catvals.sql"
cp "$top/TaldaDor/CRSPlus/crsplus.ini" "$run/"
mono "$top/build/sqlserver/SqlServerStub.exe" 14330 "$run/registry.db" "$top/TaldaDor/Database/sql/registry.sql" > "$run/sqlserver.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q ready "$run/sqlserver.log"; do
    kill -0 $server 2>/dev/null || { cat "$run/sqlserver.log"; exit 1; }
    sleep 0.2
done
cd "$run"
export WINDIR="$run" MONO_IOMAP=all LD_LIBRARY_PATH="$top/build/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
if [ -n "${DISPLAY:-}" ]; then mono "$top/build/TaldaDorCRSPlus.exe"; else xvfb-run -a mono "$top/build/TaldaDorCRSPlus.exe"; fi
