#!/usr/bin/env bash
# Starts the stand-ins, runs the command given, then stops them:
#   SQL Server stand-in on 127.0.0.1:1433, database file $KIOSK_DB (default .run/kiosk.db; :memory: for none)
#   BioStar 2 stand-in on https://localhost:$BIOSTAR_PORT (default 8443), login admin / admin123,
#   devices 1 (입구) and 2 (출구); its CA is added to Mono's trust store with cert-sync --user.
set -u
here=$(cd "$(dirname "$0")" && pwd)
state="$here/../.run"
port=${BIOSTAR_PORT:-8443}
mkdir -p "$state"
dotnet "$here/SqlServer/bin/Debug/net10.0/SqlServer.dll" "$here/../src/schema.sql" 1433 "${KIOSK_DB:-$state/kiosk.db}" > "$state/sqlserver.log" 2>&1 &
sql=$!
dotnet "$here/BioStar/bin/Debug/net10.0/BioStar.dll" "$port" admin admin123 "$state/cert" 1:입구 2:출구 > "$state/biostar.log" 2>&1 &
biostar=$!
trap 'kill $sql $biostar 2>/dev/null' EXIT
for i in $(seq 150); do
  (exec 3<>/dev/tcp/127.0.0.1/1433 && exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
  sleep 0.2
done
cert-sync --user "$state/cert/ca.pem" > /dev/null
"$@"
