#!/usr/bin/env bash
# Starts the stand-in signage server from stubs/Server, unless it already runs, then the player
# from its output folder. The server keeps running after the player ends.
# Without a display: xvfb-run -a ./run.sh
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
dotnet build stubs/Server -nologo -v q
if ! (exec 3<> /dev/tcp/127.0.0.1/8085) 2> /dev/null; then
  mono stubs/Server/bin/Debug/net48/Server.exe "$PWD/stubs/Server/data.json" &
  echo "stand-in server started, pid $! (stop it with: kill $!)"
  sleep 2
fi
cd src/bin/Debug/net48
MONO_IOMAP=all mono TORRITIX.exe
