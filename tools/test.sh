#!/usr/bin/env bash
# Builds the library and its tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/WorkFlowLib.Tests/WorkFlowLib.Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed -E 's/^global-packages: //')
cd tests/WorkFlowLib.Tests/bin/Debug/net48
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" WorkFlowLib.Tests.dll "$@"
