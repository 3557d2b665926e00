#!/usr/bin/env bash
# Starts the app on this machine: the API stand-in (stubs/ApiServer) with its example bank data on
# 127.0.0.1:5080, then the example host (stubs/AndroidHost), which does Android's part, pointed at
# it. Commands for the host come from standard input (see stubs/AndroidHost/Program.cs).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/AndroidHost/AndroidHost.csproj -v q -nologo >/dev/null
dotnet build stubs/ApiServer/ApiServer.csproj -v q -nologo >/dev/null
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls http://127.0.0.1:5080 --bank stubs/ApiServer/bankdata.json >/dev/null &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done
BRARERIX_API_BASE_URL=http://127.0.0.1:5080 dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll
