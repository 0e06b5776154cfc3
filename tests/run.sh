#!/usr/bin/env bash
# Builds and runs every test: a virtual display (Xvfb) for the forms, MONO_IOMAP=all for the
# backslash paths, then dotnet test (the net48 tests run under Mono).
set -eu
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test DiscoMAR.sln
