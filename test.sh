#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build GISServerWeb.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
out=$(MONO_IOMAP=all mono "$runner" tests/ESRI.ArcGIS.REST.Tests/bin/Debug/net48/ESRI.ArcGIS.REST.Tests.dll -noshadow 2>&1) || status=$?
echo "$out"
summary=$(echo "$out" | grep -E "Total: [0-9]+" | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, ${skipped} skipped"
exit $status
