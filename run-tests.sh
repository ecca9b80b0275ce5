#!/usr/bin/env bash
# Builds the program and its tests, runs every test under Mono (Windows Forms under Xvfb) and
# prints "N passed, N failed". Exit code: non-zero when the build or any test fails.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/MarkKun3.Tests/MarkKun3.Tests.csproj -c Release -v q -nologo || { echo "0 passed, 0 failed (build failed)"; exit 1; }
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
# The program keeps its user config under the user's local data folder: each run gets its own.
export XDG_DATA_HOME=$(mktemp -d)
# OpenCV's native library carries its own JPEG code: the system one is loaded first for System.Drawing.
# Tests run one at a time: Windows Forms under Mono has one message loop for the process.
# Windows Forms under Mono would load GTK 2, which cannot share a process with the GTK 3 that OpenCV loads.
export DESKTOP_SESSION=KDE
export LD_PRELOAD=/usr/lib/x86_64-linux-gnu/libjpeg.so.62
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/MarkKun3.Tests/bin/Release/net48/MarkKun3.Tests.dll -noshadow -noappdomain -parallel none -nologo 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
summary=$(grep -E 'Total: [0-9]+' "$log" | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
rm -rf "$log" "$XDG_DATA_HOME"
if [ -z "$summary" ]; then echo "0 passed, 0 failed (the runner printed no summary)"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
