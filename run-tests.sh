#!/bin/sh
# Builds everything and runs all tests, starting Xvfb when no display is set.
set -e
cd "$(dirname "$0")"
if [ -z "$DISPLAY" ]; then
	exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
fi
export PATH="$PWD/stubs/desktop:$PATH"
dotnet test BackEnd.sln
