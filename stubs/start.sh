#!/usr/bin/env bash
# Starts the program on this machine: the server stand-in on 127.0.0.1:5080 (unless one already
# answers there; extra arguments go to it) and the host stand-in, which reads typed commands from
# stdin. The app keeps its data under $PELMEREX_HOME/Documents (default: $HOME). A server started
# here stops when the host ends.
set -euo pipefail
cd "$(dirname "$0")/.."
export DOTNET_NOLOGO=1 DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1
dotnet build stubs/EvleLia.Host -nologo -v q >/dev/null
dotnet build stubs/PelmerexServer -nologo -v q >/dev/null
if ! curl -sf http://127.0.0.1:5080/api/update >/dev/null; then
    Logging__LogLevel__Default=Warning dotnet run --no-build --project stubs/PelmerexServer -- --urls http://127.0.0.1:5080 "$@" &
    server=$!
    trap 'kill $server 2>/dev/null' EXIT
    until curl -sf http://127.0.0.1:5080/api/update >/dev/null; do sleep 0.5; done
fi
HOME="${PELMEREX_HOME:-$HOME}" dotnet run --no-build --project stubs/EvleLia.Host
