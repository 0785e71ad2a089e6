#!/usr/bin/env bash
# Stands in for the phone (Android + MAUI's Android platform): starts the web-service stand-in (stubs/Server) with a
# copy of its sample data, then the phone against it, in this terminal. The app's log goes to $RUN/phone.log.
# Usage: stubs/Device/start.sh [PORT]     (state stays in $RUN, default /tmp/registrohorario; delete it to start over)
set -euo pipefail
cd "$(dirname "$0")/../.."
PORT=${1:-5080}
RUN=${RUN:-/tmp/registrohorario}
mkdir -p "$RUN/server"
[ -f "$RUN/server/sample-data.json" ] || cp stubs/Server/sample-data.json "$RUN/server/"
for project in stubs/Server/Server.csproj stubs/Device/Device.csproj; do
  dotnet build "$project" --artifacts-path "$RUN/build" -v q -nologo -clp:ErrorsOnly >&2
done
dotnet "$RUN/build/bin/Server/debug/Server.dll" --data "$RUN/server/sample-data.json" --port "$PORT" > "$RUN/server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do kill -0 $server 2>/dev/null || { cat "$RUN/server.log" >&2; exit 1; }; sleep 0.3; done
dotnet "$RUN/build/bin/Device/debug/Device.dll" --server "http://127.0.0.1:$PORT/ws" --storage "http://127.0.0.1:$PORT/storage" \
  --data "$RUN/phone" 2>> "$RUN/phone.log"
