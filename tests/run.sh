#!/usr/bin/env bash
# Builds and runs every test: the local SFTP server for hosted mode, a virtual display (Xvfb)
# for the forms, MONO_IOMAP=all for the backslash paths, then dotnet test (net48 under Mono).
set -eu
cd "$(dirname "$0")/.."
bash tests/sftp-server.sh
trap 'bash tests/sftp-server.sh stop' EXIT
export MONO_IOMAP=all
timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test DiscoMAR.sln
