#!/bin/bash
# Builds everything, then runs the tests under Mono, with a display from Xvfb and a registry of their own.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$(mktemp -d)
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT
# The runner runs beside the tests with the legacy unhandled-exception policy, as the update program
# does: under Mono, a Task Scheduler service that failed to start throws again from its finalizer.
runner="$packages/xunit.runner.console/2.9.3/tools/net48"
cp "$runner/xunit.console.exe" "$runner/xunit.runner."*.dll out/
sed 's|<runtime>|<runtime><legacyUnhandledExceptionPolicy enabled="1" />|' "$runner/xunit.console.exe.config" > out/xunit.console.exe.config
rm -f out/TestResults.xml
status=0
xvfb-run -a mono out/xunit.console.exe out/Tests.dll -noappdomain -xml out/TestResults.xml "$@" || status=$?
python3 - <<'PY' || true
import xml.etree.ElementTree as ET
a = ET.parse("out/TestResults.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
