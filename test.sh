#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build GISServerWeb.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
# The post-install program's tests open its windows: they run on a virtual display.
out=$(MONO_IOMAP=all xvfb-run -a mono "$runner" tests/ESRI.ArcGIS.REST.Tests/bin/Debug/net48/ESRI.ArcGIS.REST.Tests.dll \
  tests/WebPostInstall.Tests/bin/Debug/net48/WebPostInstall.Tests.dll \
  tests/ESRI.ArcGIS.Manager.Tests/bin/Debug/net48/ESRI.ArcGIS.Manager.Tests.dll -noshadow -parallel none 2>&1) || status=$?
echo "$out"
summary=$(echo "$out" | grep -E "Total: +[0-9]+," | sed -E 's/.*Total: +([0-9]+), Errors: +([0-9]+), Failed: +([0-9]+), Skipped: +([0-9]+).*/\1 \2 \3 \4/' \
  | awk '{t+=$1; e+=$2; f+=$3; s+=$4} END {print t, e, f, s}')
read -r total errors failed skipped <<< "$summary"
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, ${skipped} skipped"
exit $status
