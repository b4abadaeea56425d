#!/usr/bin/env bash
# Installs what is missing, builds everything and runs all tests; the site tests start the site themselves.
set -e
cd "$(dirname "$0")"
bash .ci/install
MONO_IOMAP=all dotnet test tests/ReportViewer.Tests.csproj -nologo
