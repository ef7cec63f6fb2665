#!/usr/bin/env bash
# Starts the program: the backend stand-in on a free loopback port (its log in server.log), the app
# pointed at it through TALROVIA_BASEURL, and the device host reading commands from standard input.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Android.Host/Android.Host.csproj -nologo -v q >/dev/null
dotnet build stubs/Server/Server.csproj -nologo -v q >/dev/null
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" > server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/"; do sleep 0.2; done
export TALROVIA_BASEURL="http://127.0.0.1:$port" TALROVIA_KDAPIURL="http://127.0.0.1:$port" TALROVIA_WXPAYURL="http://127.0.0.1:$port"
export TALROVIA_APKURL="http://127.0.0.1:$port/download/app.apk"
dotnet stubs/Android.Host/bin/Debug/net10.0/Android.Host.dll
