#!/usr/bin/env bash
# Registers the recorder stand-in beside this file in a Mono registry folder, the one that
# MONO_REGISTRY_PATH names: HKEY_LOCAL_MACHINE\SOFTWARE\devnz, value "GBPVR INSTALLDIR".
# Usage: register.sh REGISTRY_DIR
set -eu
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1/LocalMachine/software/devnz"
printf '<values>\n<value name="GBPVR INSTALLDIR" type="string">%s/</value>\n</values>\n' "$here" \
  > "$1/LocalMachine/software/devnz/values.xml"
