#!/usr/bin/env bash
# Starts the built NLGrabXMLTV in the current folder (the one that holds Config.xml) against the
# stand-ins in stubs/: the listings website, serving LISTINGS_DIR, and the recorder, registered in a
# Mono registry folder that lives as long as the run.
# Usage: bash run.sh LISTINGS_DIR [-sample]
set -u
repo=$(cd "$(dirname "$0")" && pwd)
listings=$1
shift
exec 3< <(python3 -u "$repo/stubs/tvguide/server.py" "$listings")
server=$!
read -r port <&3
registry=$(mktemp -d)
bash "$repo/stubs/gbpvr/register.sh" "$registry"
# Standard input is closed, so a refused start prints its message and ends without waiting for a key.
MONO_IOMAP=all MONO_REGISTRY_PATH="$registry" http_proxy="http://127.0.0.1:$port/" \
  mono "$repo/src/NLGrabXMLTV/bin/Debug/net48/NLGrabXMLTV.exe" "$@" </dev/null
status=$?
kill "$server"
rm -rf "$registry"
exit $status
