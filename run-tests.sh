#!/bin/bash
# Builds everything (the ODBC driver stand-in too) and runs all tests, starting Xvfb when no
# display is set and the SQL Server stand-in when nothing answers on its port.
set -e
cd "$(dirname "$0")"
if [ -z "$DISPLAY" ]; then
	exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
fi
export PATH="$PWD/stubs/desktop:$PATH" NTLM_USER_FILE="$PWD/stubs/SqlServer/ntlm-users" ODBCSYSINI="$PWD/stubs/OdbcDriver/bin" \
	FONTCONFIG_FILE="$PWD/stubs/desktop/fonts.conf"
dotnet build BackEnd.sln
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
	mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$(mktemp -d)" 1433 &
	trap 'kill $!' EXIT
	for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
fi
dotnet test BackEnd.sln --no-build
