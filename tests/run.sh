#!/usr/bin/env bash
# Builds the solution and runs every test under Mono inside a virtual X display.
# The tests start the stand-in server (stubs/WildcatServer) themselves.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Elnerex.Wildcat.RestClient.slnx -nologo -v quiet
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
export MONO_IOMAP=all
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/bin/Debug/net48/Elnerex.Wildcat.RestClient.Tests.dll -noappdomain -parallel none "$@"
