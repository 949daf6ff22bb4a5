#!/bin/bash
# Builds ROWebLogin and the stand-ins in stubs/, starts the member-site stand-in on
# 127.0.0.1:${MEMBER_SITE_PORT:-8080} and runs ROWebLogin against it with the client stand-in and
# libuser32.so found as Mono needs them. Arguments go to ROWebLogin (an attraction ID: one-shot start).
set -e
cd "$(dirname "$0")/.."
make -s -C stubs
dotnet build -c Release -v q -nologo src/ROWebLogin.csproj >/dev/null
PORT=${MEMBER_SITE_PORT:-8080}
python3 -u stubs/membersite.py "$PORT" &
SITE=$!
trap 'kill $SITE' EXIT
export MEMBER_SITE_URL="http://127.0.0.1:$PORT/" MONO_IOMAP=all
export PATH="$PWD/stubs/bin:$PATH" LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
mono src/bin/Release/net48/ROWebLogin.exe "$@"
