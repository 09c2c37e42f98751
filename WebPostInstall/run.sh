#!/usr/bin/env bash
# Starts the post-install program: builds it and runs it with the given arguments (/?, /s ...,
# /gui <instance> [port], /lang <LCID>, or none for the wizard) on the run folder that start.sh
# uses (RUN_DIR, default /tmp/gisserverweb: the GIS server stand-in's site and the instance
# folder, copied from the seed data when the folder isn't there yet). Event log entries go to
# RUN_DIR/eventlog. Without a display it runs under xvfb-run.
set -euo pipefail
cd "$(dirname "$0")/.."
RUN_DIR="${RUN_DIR:-/tmp/gisserverweb}"
dotnet build WebPostInstall/WebPostInstall.csproj -nologo -v q
if [ ! -d "$RUN_DIR/site" ]; then
  mkdir -p "$RUN_DIR"
  cp -r site "$RUN_DIR/site"
  cp -r instance "$RUN_DIR/instance"
fi
export GIS_SITE_DIR="$RUN_DIR/site"
export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE="local:$RUN_DIR/eventlog"
exe=WebPostInstall/bin/Debug/net48/WebPostInstall.exe
if [ -n "${DISPLAY:-}" ]; then
  mono "$exe" "$@"
else
  xvfb-run -a mono "$exe" "$@"
fi
