#!/usr/bin/env bash
# Builds everything and runs all tests under Mono and Xvfb; prints "N passed, F failed" at the end.
set -u
cd "$(dirname "$0")"
dotnet build BrisaLix.sln -v q -nologo -clp:ErrorsOnly || exit 1
gcc -shared -fPIC -O2 -o stubs/tool/ptyfix.so stubs/tool/ptyfix.c -ldl || exit 1
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -name xunit.console.exe -path '*net48*' | head -1)
log=$(mktemp)
LD_PRELOAD=$PWD/stubs/tool/ptyfix.so xvfb-run -a -s "-screen 0 1280x1024x24" \
	mono "$runner" tests/bin/Debug/net48/Tests.dll "$@" 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
summary=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$log" | tail -1)
rm -f "$log"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
[ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
