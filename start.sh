#!/usr/bin/env bash
# Starts the central-server stand-in (stubs/CentralServer) on 127.0.0.1:10201 and DevHelper, whose settings
# (DevHelper.exe.config, update.xml) point every server it names at this machine. Under Xvfb when there is no display.
# BROWSER: the program the home page opens in (saved once in userData/config.json); UPDATES_DIR: the stand-in's update folder.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -c Release -v q 001_DevHelper/DevHelper.csproj
dotnet build -c Release -v q stubs/CentralServer/CentralServer.csproj
out=$PWD/001_DevHelper/bin/Release/net48
mono stubs/CentralServer/bin/Release/net48/CentralServer.exe --port 10201 --user "visitor:visitor:访客" \
  --files "$PWD/stubs/CentralServer/files" --updates "${UPDATES_DIR:-$PWD/updates}" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
if [ ! -f "$out/userData/config.json" ]; then
  mkdir -p "$out/userData"
  echo "{\"BrowserPath\":\"${BROWSER:-$(command -v xdg-open || command -v echo)}\"}" > "$out/userData/config.json"
fi
cd "$out"
if [ -n "${DISPLAY:-}" ]; then
  MONO_IOMAP=all mono DevHelper.exe
else
  MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" mono DevHelper.exe
fi
