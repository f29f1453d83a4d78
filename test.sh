#!/bin/bash
# Builds everything, then runs the tests under Mono, with a display from Xvfb and a registry of their own.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$(mktemp -d)
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT
# The runner runs beside the tests.
runner="$packages/xunit.runner.console/2.9.3/tools/net48"
cp "$runner/xunit.console.exe"* "$runner/xunit.runner."*.dll out/
rm -f out/TestResults*.xml
# Mono's WinForms posts every continuation to the thread that made the first control, so the tests
# that drive windows run each in a process of their own; extra arguments run once as given.
windowed="Tests.ViewTests Tests.StartTests"
runs=()
if [ $# -gt 0 ]; then
    runs+=("$*")
else
    rest=""
    for class in $windowed; do rest="$rest -noclass $class"; runs+=("-class $class"); done
    runs=("$rest" "${runs[@]}")
fi
status=0
index=0
for run in "${runs[@]}"; do
    index=$((index + 1))
    xvfb-run -a mono out/xunit.console.exe out/Tests.dll -noappdomain -xml "out/TestResults$index.xml" $run || status=$?
done
python3 - <<'PY' || true
import glob, xml.etree.ElementTree as ET
counts = [0, 0, 0]
for name in glob.glob("out/TestResults*.xml"):
    a = ET.parse(name).getroot().find("assembly")
    counts = [c + int(a.get(k) or 0) for c, k in zip(counts, ("passed", "failed", "skipped"))]
print(f"{counts[0]} passed, {counts[1]} failed, {counts[2]} skipped")
PY
exit $status
