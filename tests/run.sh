#!/bin/bash
# Builds the stand-ins and ROWebLogin and runs the tests under Mono. Without a DISPLAY it starts a
# virtual one (Xvfb :99) with a window manager (jwm), which the client monitor's minimise needs.
set -e
cd "$(dirname "$0")/.."
make -s -C stubs
if [ -z "$DISPLAY" ]; then
	Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
	export DISPLAY=:99
	sleep 1
	jwm >/dev/null 2>&1 &
fi
export MONO_IOMAP=all PATH="$PWD/stubs/bin:$PATH" LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet test tests/ROWebLogin.Tests
