#!/bin/bash
# Starts ELRITRA under Mono with the stand-ins of stubs/: stubs/start.sh "elritra://remotefile=...&filetitle=..."
# Builds the program, sets up the stubs (env.sh) and, when no display is set, starts Xvfb on :99 with a
# window manager (openbox), which gives the window focus as a desktop does, and a system tray (trayer) for the icon.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$ROOT/src/ELRITRA.csproj" -c Release -nologo -v q >/dev/null
. "$ROOT/stubs/env.sh"
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    xdpyinfo >/dev/null 2>&1 || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; openbox >/dev/null 2>&1 & sleep 1; trayer >/dev/null 2>&1 & sleep 1; }
fi
exec mono "$ROOT/src/bin/Release/net48/ELRITRA.exe" "$@"
