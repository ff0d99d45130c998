#!/usr/bin/env bash
# Starts the program with its stand-ins: the content server, three headsets, then the host.
# The stand-ins are stopped when the host ends.
set -euo pipefail
cd "$(dirname "$0")"
export OBLETRO_API_URL=${OBLETRO_API_URL:-http://127.0.0.1:5080/}
# No browser here: the URL opener stand-in prints what the app opens.
export PATH="$PWD/stubs/xdg-open:$PATH"
export UNITY_DATA_PATH=${UNITY_DATA_PATH:-$HOME/.config/unity3d/Obletro-start}
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
for stub in ContentServer Headset; do
  [ -d "stubs/$stub" ] && dotnet build "stubs/$stub" -v q -nologo >/dev/null
done
dotnet build host -v q -nologo >/dev/null
if [ -d stubs/ContentServer ]; then
  dotnet stubs/ContentServer/bin/Debug/net10.0/ContentServer.dll --urls "${OBLETRO_API_URL%/}" >/tmp/obletro-content-server.log 2>&1 &
  pids+=($!)
  until curl -s "${OBLETRO_API_URL}" >/dev/null; do sleep 0.5; done
fi
if [ -d stubs/Headset ]; then
  # Headset console commands go through this pipe (echo 'drop 1' > /tmp/obletro-headsets.in); OBLETRO_HEADSETS sets its arguments.
  rm -f /tmp/obletro-headsets.in && mkfifo /tmp/obletro-headsets.in
  dotnet stubs/Headset/bin/Debug/net10.0/Headset.dll ${OBLETRO_HEADSETS:---count 3} <>/tmp/obletro-headsets.in >/tmp/obletro-headsets.log 2>&1 &
  pids+=($!)
fi
dotnet host/bin/Debug/net10.0/Host.dll
