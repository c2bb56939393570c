#!/bin/bash
# Installs what is missing (Mono, Xvfb), builds, and runs the tests under Xvfb against the
# vendor server's stand-in and the browser's stand-in (stubs/).
cd "$(dirname "$0")"
dpkg -s mono-complete xvfb > /dev/null 2>&1 ||
    { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb; } || exit 1
python3 stubs/vendor_server.py 8765 &
server=$!
MONO_IOMAP=all PATH="$PWD/stubs:$PATH" VENDOR_URL=http://127.0.0.1:8765/ xvfb-run -a dotnet test tests
status=$?
kill $server
exit $status
