#!/bin/bash
# Starts the update program (001-006, 008, 009) on this machine's stand-ins: builds what is missing, serves the
# sample catalog (sample/) with the update-server stand-in, seeds the program's settings in a registry of its own
# under out/start, and opens the window (under Xvfb when there is no display). Arguments go to the program.
# The server stops when the program (and any instance it started) ends.
set -euo pipefail
cd "$(dirname "$0")"
[ -e out/TELRAVIK.UpdateService.exe ] || ./build.sh
root=$(pwd)
state=$root/out/start
mkdir -p "$state/data/Update Service/Installers" "$state/data/LaunchConditions" "$state/home"
[ -e "$state/installed.txt" ] || cp sample/installed.txt "$state/installed.txt"

fifo=$state/server.in
rm -f "$fifo" && mkfifo "$fifo"
mono out/UpdateServer.exe --port 0 --catalog sample/catalog.xml --files sample/files < "$fifo" > "$state/server.log" 2>&1 &
server=$!
exec 3> "$fifo"
trap 'exec 3>&-; kill $server 2>/dev/null || true; rm -f "$fifo"' EXIT
until url=$(grep -o 'http://[^ ]*' "$state/server.log"); do
    kill -0 $server 2>/dev/null || { cat "$state/server.log"; exit 1; }
    sleep 0.2
done

# HKLM values the program reads (Mono keeps each key as a folder with a values.xml, names in lower case).
export MONO_REGISTRY_PATH=$state/registry
value() { echo "<value name=\"$1\" type=\"string\">$2</value>"; }
seed() {
    mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/software/telravik/$1"
    echo "<values>$2</values>" > "$MONO_REGISTRY_PATH/LocalMachine/software/telravik/$1/values.xml"
}
seed "common/installer" "$(value NIPUBAPPDATADIR "$state/data")"
seed "update service/niupdatecommondata" "$(value WebPipelineUrl "$url")$(value LaunchConditionsDir "$state/data/LaunchConditions")"
seed "metasuite" "$(value SetupExePath "$root/out/setup.exe")$(value Path "$root/out")"
seed "package manager" "$(value GUIExecutableFullPath "$root/out/PackageManager.exe")"

export MIFSYSTEMUTILITY_DB=$state/installed.txt NIWSRP_LOG=$state/report.log XDG_DATA_HOME=$state/home MONO_IOMAP=all
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
"${display[@]}" mono "$root/out/TELRAVIK.UpdateService.exe" "$@"
# The program starts itself again (-recheck after an install): the server stays until the last one ends.
while pgrep -f "$root/out/TELRAVIK.UpdateService.exe" > /dev/null; do
    sleep 1
done
