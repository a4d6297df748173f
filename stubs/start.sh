#!/usr/bin/env bash
# Starts SelectFileStore on the stand-in device, from any folder: builds the program and the
# coredll stand-in when they are missing, makes the device when it is missing (device/ beside
# stubs/, holding the folder named \ that the dialog lists as "My Device"), keeps the registry
# stand-in's file in device/registry.txt, starts Xvfb only when no DISPLAY is set, and hands back
# the dialog's exit code: 1 for OK, 2 for Cancel.
top=$(cd "$(dirname "$0")/.." && pwd)
exe="$top/src/bin/Debug/net48/SelectFileStore.exe"
device="$top/device"
[ -f "$exe" ] || dotnet build "$top/src" -nologo -v q || exit 1
[ -d "$device/\\" ] || mkdir -p "$device/\\/My Documents/Nevo" "$device/\\/Nevo2/UserData" "$device/\\/Windows" || exit 1
export COREDLL_REGISTRY="$device/registry.txt"
cd "$device" || exit 1
if [ -z "$DISPLAY" ]; then
	exec xvfb-run -a -s -noreset mono "$exe"
fi
exec mono "$exe"
