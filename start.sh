#!/usr/bin/env bash
# The start command: builds the example, starts the map service stand-in on a free loopback port,
# runs the example with the host's proxy-server setting pointing at it, and stops the stand-in.
# Usage: ./start.sh COMMAND ARGS...   (./start.sh alone lists the commands)
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/example/Example.csproj" -nologo -v q -clp:ErrorsOnly > /dev/null
out="$here/example/bin/Debug/net48"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mono "$here/stubs/MapService/bin/Debug/net48/MapService.exe" "$port" > /dev/null &
service=$!
trap 'kill $service 2> /dev/null' EXIT
sed -i "s|key=\"ProxyServer\" value=\"[^\"]*\"|key=\"ProxyServer\" value=\"http://127.0.0.1:$port/\"|" "$out/Example.exe.config"
for i in $(seq 50); do (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null && break; sleep 0.1; done
mono "$out/Example.exe" "$@"
