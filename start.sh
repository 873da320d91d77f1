#!/usr/bin/env bash
# The start: builds everything, starts the server stand-in in the background, then runs the app
# on this terminal (commands on stdin, see README). Settings: see README.
set -e
cd "$(dirname "$0")"
dotnet build MitaTo.sln -nologo -v q >/dev/null
export APP_SERVER="${APP_SERVER:-localhost:5080}"
dotnet stubs/server/bin/Debug/net10.0/server.dll &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 100); do
  (echo > "/dev/tcp/${APP_SERVER%:*}/${APP_SERVER##*:}") 2>/dev/null && break
  sleep 0.1
done
dotnet host/bin/Debug/net10.0/host.dll
