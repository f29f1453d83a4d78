#!/bin/bash
# Builds everything, then runs the tests under Mono, with a display from Xvfb and a registry of their own.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$(mktemp -d)
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" out/Tests.dll -noappdomain -xml out/TestResults.xml "$@" || status=$?
python3 - <<'PY' || true
import xml.etree.ElementTree as ET
a = ET.parse("out/TestResults.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
