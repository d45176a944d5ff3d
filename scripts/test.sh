#!/usr/bin/env bash
# Installs what is missing, builds, starts the site with a fresh database, runs the tests and stops what it started.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
bash "$ROOT/scripts/start.sh" || { bash "$ROOT/scripts/stop.sh"; exit 1; }
dotnet test "$ROOT/tests" -nologo "$@"
rc=$?
bash "$ROOT/scripts/stop.sh"
exit $rc
