# Sets up the stand-ins for ELRITRA under Mono; source it (". stubs/env.sh").
# Builds stubs/out, starts the stub vendor server once, and exports what the program needs:
# http_proxy to that server, MONO_IOMAP for the program's '\' paths, wintrust on LD_LIBRARY_PATH,
# xdg-open on PATH, and a TMPDIR under LocalApplicationData, as Windows' %TEMP% is.
STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
bash "$STUBS/build.sh" || return 1
export STUB_PORT="${STUB_PORT:-$((18000 + $(echo "$STUBS" | cksum | cut -d" " -f1) % 1000))}"  # a port of its own per checkout
export STUB_LOG="$STUBS/out/server.log"
export STUB_FILES="$STUBS/out/files"
export STUB_CA_FILE="$STUBS/out/ca.pem"
export XDG_OPEN_LOG="$STUBS/out/xdg-open.log"
if ! (exec 3<>"/dev/tcp/127.0.0.1/$STUB_PORT") 2>/dev/null; then
    nohup python3 "$STUBS/server.py" "$STUB_PORT" "$STUB_FILES" "$STUBS/out" "$STUB_LOG" >/dev/null 2>&1 &
    for i in 1 2 3 4 5 6 7 8 9 10; do (exec 3<>"/dev/tcp/127.0.0.1/$STUB_PORT") 2>/dev/null && break; sleep 0.5; done
fi
export http_proxy="http://127.0.0.1:$STUB_PORT" no_proxy=""
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$STUBS/out/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$STUBS/bin:$PATH"
export TMPDIR="${XDG_DATA_HOME:-$HOME/.local/share}/Temp"
mkdir -p "$TMPDIR"
