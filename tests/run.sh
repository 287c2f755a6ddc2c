#!/bin/bash
# Builds MiniClient and its tests and runs the tests under Mono (needs DISPLAY and server/start.sh).
set -e
cd "$(dirname "$0")/.."
dotnet build tests -nologo -v q
export XDG_CONFIG_HOME=$(mktemp -d)
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/MiniClient.Tests.dll -noshadow -parallel none
