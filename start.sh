#!/usr/bin/env bash
# Starts the API stand-in on loopback and the app in host/ against it; stops the API when the app ends.
# Usage: ./start.sh [url] (commands on standard input, one a line).
set -eu
cd "$(dirname "$0")"
port=${LANDEVEL_PORT:-5080}
dotnet build host/host.csproj -v q -nologo -clp:ErrorsOnly >&2
dotnet build stubs/Api/Api.csproj -v q -nologo -clp:ErrorsOnly >&2
dotnet stubs/Api/bin/Debug/net10.0/Api.dll --urls "http://127.0.0.1:$port" >/dev/null &
api=$!
trap 'kill $api 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
LANDEVEL_API="http://127.0.0.1:$port/api/" dotnet host/bin/Debug/net10.0/LandeVel.Host.dll "$@"
