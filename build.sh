#!/bin/bash
# Builds every project of Parts.sln and the native stand-ins into out/.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
for source in stubs/native/*.c; do
    [ -e "$source" ] || continue
    name=$(basename "$source" .c)
    gcc -shared -fPIC -O2 -o "out/lib$name.so" "$source" -ldl
done
dotnet build Parts.sln -nologo -v quiet -clp:ErrorsOnly
