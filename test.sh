#!/usr/bin/env bash
# The test command: installs what is missing, builds, starts the whole stack (start.sh --detach),
# runs the tests against it, and stops the stack again.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
"$ROOT/start.sh" --detach
trap '"$ROOT/start.sh" stop' EXIT
dotnet test "$ROOT/tests" -nologo "$@"
