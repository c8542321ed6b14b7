#!/bin/sh
# Sets up the machine, builds retarget and its tests, and runs all tests on the 32-bit runtime.
set -e
cd "$(dirname "$0")"
./setup.sh
dotnet build tests -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
.mono32/usr/bin/mono-sgen --config .mono32/config "$runner" tests/bin/Debug/net48/retarget.Tests.dll -noappdomain
