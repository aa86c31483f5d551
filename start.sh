#!/usr/bin/env bash
# Starts BrisaLix under Mono (building it first if needed) in DIR, the folder that holds the COMn
# links of plugged tools (default: the current folder), with the pty library preloaded.
set -eu
top=$(cd "$(dirname "$0")" && pwd)
dir=$(cd "${1:-.}" && pwd)
exe=$top/BrisaLix/bin/Debug/net48/BrisaLix.exe
[ -f "$exe" ] || dotnet build "$top/BrisaLix.sln" -v q -nologo
[ -f "$top/stubs/tool/ptyfix.so" ] || gcc -shared -fPIC -O2 -o "$top/stubs/tool/ptyfix.so" "$top/stubs/tool/ptyfix.c" -ldl
cd "$dir"
LD_PRELOAD=$top/stubs/tool/ptyfix.so exec mono "$exe"
