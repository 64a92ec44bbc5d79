#!/usr/bin/env bash
# Starts a throwaway PostgreSQL 15 cluster and the SQL Server stand-in (stubs/SqlServer) on
# 127.0.0.1, loads src/schema.sql, runs the command it is given with GEARS_CONNECTION (SqlClient's
# connection string to the stand-in) and GEARS_POSTGRES (Npgsql's, for test data) set, stops both
# and exits with the command's status. Usage: bash stubs/run.sh COMMAND [ARGS...]
top=$(cd "$(dirname "$0")/.." && pwd)
bin=/usr/lib/postgresql/15/bin
pgport=${GEARS_PG_PORT:-55432} port=${GEARS_PORT:-51433}
tmp=$(mktemp -d)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
[ "$(id -u)" = 0 ] && chown postgres "$tmp"
trap 'kill $stub 2>/dev/null; as_pg "$bin/pg_ctl" -D "$tmp/data" -m fast stop >/dev/null 2>&1; rm -rf "$tmp"' EXIT
as_pg "$bin/initdb" -D "$tmp/data" -A trust -U postgres >/dev/null &&
as_pg "$bin/pg_ctl" -D "$tmp/data" -o "-h 127.0.0.1 -p $pgport -k $tmp" -l "$tmp/log" -w start >/dev/null &&
psql -h 127.0.0.1 -p "$pgport" -U postgres -qc 'CREATE DATABASE gears' || exit 1
if [ -f "$top/src/schema.sql" ]; then
  psql -h 127.0.0.1 -p "$pgport" -U postgres -d gears -v ON_ERROR_STOP=1 -qf "$top/src/schema.sql" || exit 1
fi
export GEARS_POSTGRES="Host=127.0.0.1;Port=$pgport;Username=postgres;Database=gears"
export GEARS_CONNECTION="Server=tcp:127.0.0.1,$port;User ID=sa;Password=unused;Encrypt=False"
dotnet build "$top/stubs/SqlServer" -o "$tmp/stub" >"$tmp/build" || { cat "$tmp/build"; exit 1; }
dotnet "$tmp/stub/SqlServer.dll" "$port" "$GEARS_POSTGRES" & stub=$!
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do kill -0 $stub || exit 1; sleep 0.2; done
"$@"
