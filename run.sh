#!/usr/bin/env bash
# Starts the stand-in signage server from stubs/Server, then the player from its output folder.
# Without a display: xvfb-run -a ./run.sh
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
dotnet build stubs/Server -nologo -v q
mono stubs/Server/bin/Debug/net48/Server.exe "$PWD/stubs/Server/data.json" &
server=$!
trap 'kill $server' EXIT
sleep 2
cd src/bin/Debug/net48
MONO_IOMAP=all mono TORRITIX.exe
