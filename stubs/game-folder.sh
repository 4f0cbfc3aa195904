#!/bin/sh
# Lays out a stand-in game folder in $1 (RenlaVan.exe beside the stand-ins of the game, the Flash
# control and regsvr32, with a registry of its own) and starts RenlaVan.exe there.
# A second argument "layout" only lays it out; "start" only starts it. Build everything first.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$1"
dir=$(cd "$1" && pwd)
if [ "$2" != start ]; then
  mkdir -p "$dir/ini" "$dir/SysWOW64" "$dir/registry"
  cp "$root/RenlaVan/bin/Debug/net48/RenlaVan.exe" "$root/stubs/TelnoMex.exe" "$root/stubs/Flash.ocx" "$dir"
  cp "$root"/stubs/Conquer/bin/Debug/net10.0/Conquer* "$dir"
  cp "$root/stubs/ini/GameSetup.Ini" "$dir/ini"
  cp "$root/stubs/regsvr32/bin/Debug/net48/regsvr32.exe" "$dir/SysWOW64"
fi
[ "$2" = layout ] && exit 0
cd "$dir"
MONO_IOMAP=all MONO_REGISTRY_PATH="$dir/registry" exec mono RenlaVan.exe
