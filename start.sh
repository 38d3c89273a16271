#!/usr/bin/env bash
# Starts SMPPClient under Mono from its build folder (run ./test.sh or dotnet build first); without
# a display it runs under xvfb-run.
cd "$(dirname "$0")/SMPPClient/src/bin/Debug/net48" || exit 1
export MONO_IOMAP=all LANG=ru_RU.UTF-8
if [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1280x1024x24" mono SMPPClient.exe; fi
exec mono SMPPClient.exe
