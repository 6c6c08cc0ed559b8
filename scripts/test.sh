#!/usr/bin/env bash
# On a clean checkout: installs what is missing, builds and starts the site and its services
# (scripts/start.sh), then runs the tests in tests/ against it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start.sh
dotnet test tests/MelbeVel.Tests.csproj -nologo
