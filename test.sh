#!/usr/bin/env bash
# Builds every assembly and runs all the tests under Mono; the last line is "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all LANG=ru_RU.UTF-8
dotnet build SMPPClient.slnx -nologo -v q || exit 1
out=$(mktemp)
run="timeout 1500 mono tests/SMPPClient.Tests/bin/Debug/net48/xunit.console.exe tests/SMPPClient.Tests/bin/Debug/net48/SMPPClient.Tests.dll -noshadow"
if [ -z "$DISPLAY" ] && command -v xvfb-run >/dev/null; then run="xvfb-run -a -s '-screen 0 1280x1024x24' $run"; fi
eval "$run" | tee "$out"
code=$?
total=$(grep -oE 'Total: [0-9]+' "$out" | tail -n 1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$out" | tail -n 1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$out" | tail -n 1 | grep -oE '[0-9]+')
rm -f "$out"
failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$(( ${total:-0} - failed )) passed, ${failed} failed"
[ "$code" -eq 0 ] && [ -n "$total" ]
