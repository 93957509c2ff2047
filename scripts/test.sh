#!/usr/bin/env bash
# Builds the solution and runs all tests, after starting the local services (scripts/services.sh).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/services.sh"
dotnet build "$root/DocumentBuilder.sln" -v q -nologo
set +e
dotnet test "$root/tests/DocumentBuilder.Tests" --no-build -nologo | tee "$root/.run/test.log"
status=${PIPESTATUS[0]}
set -e
# The summary as one plain line: "N passed, N failed".
sed -nE 's/.*Failed: *([0-9]+), Passed: *([0-9]+).*/\2 passed, \1 failed/p' "$root/.run/test.log" | tail -1
exit "$status"
