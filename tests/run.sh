#!/bin/bash
# Builds the solution and runs the xunit tests under Mono; forms run under Xvfb.
# Extra arguments go to the xunit console runner (for instance: -class Tests.MobilePos.FramingTests).
set -e
cd "$(dirname "$0")/.."
dotnet build Program.sln -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
set +e
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
line=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$out" | tail -1)
read -r total errors failed skipped <<<"$(echo "$line" | tr -dc '0-9 ' | tr -s ' ')"
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, ${skipped:-0} skipped"
rm -f "$out"
exit $rc
