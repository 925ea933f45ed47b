#!/usr/bin/env bash
# Start one of the programs: ./start.sh PROGRAM [ARGS]
# PROGRAM: sumo, install, addoninstaller, modelchecker, callemex. Build first: bash .ci/run
set -u
here=$(cd "$(dirname "$0")" && pwd)
prog=${1:-}; shift || true
case "$prog" in
  sumo) exe="$here/008_Sumo/bin/Debug/net48/Sumo.exe"
    ini="${XDG_CONFIG_HOME:-$HOME/.config}/Zenlania/Calsatia26/sumo.ini"
    [ -f "$ini" ] || { mkdir -p "$(dirname "$ini")" && cp "$(dirname "$exe")/sumo.ini" "$ini"; }
    set -- -noinstall "$(dirname "$exe")/demo.dynlic" "$ini" "$@" ;;
  addoninstaller) exe="$here/006_Sumo/bin/Debug/net48/AddonInstaller.exe" ;;
  callemex) exe="$here/005_Utl/bin/Debug/net48/CALLEMEX.exe" ;;
  modelchecker) exe="$here/007_ModelChecker/bin/Debug/net48/ModelChecker.exe" ;;
  install) exe="$here/001_Install/bin/Debug/net48/Install.exe" ;;
  *) echo "usage: ./start.sh PROGRAM [ARGS]   (PROGRAM: see README)"; exit 2 ;;
esac
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a mono "$exe" "$@"
fi
exec mono "$exe" "$@"
