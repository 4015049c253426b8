#!/usr/bin/env bash
# Builds the add-in, the stand-ins and the tests, then runs the tests under Mono in Xvfb.
# Ends with a line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/SoldaRix.Tests/SoldaRix.Tests.csproj -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
# The add-in keeps its files in the application data folder: a fresh one for each run.
export HOME="$(mktemp -d)"
export XDG_CONFIG_HOME="$HOME/.config"
cd tests/SoldaRix.Tests/bin/Debug/net48
# -noreset: Xvfb resets when its last client leaves, and a host started meanwhile finds no display.
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" mono "$runner" SoldaRix.Tests.dll -parallel none -noshadow | tee "$HOME/xunit.log"
status=${PIPESTATUS[0]}
summary=$(grep -E 'Total: [0-9]+' "$HOME/xunit.log" | tail -n 1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$summary" ]; then total=0; failed=0; errors=1; skipped=0; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
