#!/usr/bin/env bash
# Installs what is missing, builds everything and runs all tests; the site tests start the site themselves.
set -eo pipefail
cd "$(dirname "$0")"
bash .ci/install
log=$(mktemp)
status=0
MONO_IOMAP=all dotnet test tests/ReportViewer.Tests.csproj -nologo | tee "$log" || status=$?
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log"
rm -f "$log"
exit $status
