#!/usr/bin/env bash
# Starts the built NLGrabXMLTV in the current folder (the one that holds Config.xml) against the
# stand-in in stubs/ for the listings website, serving LISTINGS_DIR.
# Usage: bash run.sh LISTINGS_DIR [-sample]
set -u
repo=$(cd "$(dirname "$0")" && pwd)
listings=$1
shift
exec 3< <(python3 -u "$repo/stubs/tvguide/server.py" "$listings")
server=$!
read -r port <&3
MONO_IOMAP=all http_proxy="http://127.0.0.1:$port/" \
  mono "$repo/src/NLGrabXMLTV/bin/Debug/net48/NLGrabXMLTV.exe" "$@"
status=$?
kill "$server"
exit $status
