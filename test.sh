#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds the suite into bin/ and runs the tests under Mono and Xvfb.
# Ends with a line "N passed, N failed"; exits non-zero when the build or a test fails.
set -u
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v mcs >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel xvfb xauth >/dev/null || exit 1
fi
dotnet build Suite.sln -nologo -v q || exit 1
# The runner sits in bin/ beside the programs, so that Application.StartupPath is the install folder, as in a real start.
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.* bin/
rm -f bin/test-results.xml
MONO_IOMAP=all timeout 1800 xvfb-run -a mono bin/xunit.console.exe bin/Tests.dll -noshadow -noappdomain -xml bin/test-results.xml "$@" | tee bin/test-output.txt
rc=${PIPESTATUS[0]}
# The failures again, each with its output (a host test's: the host's standard error and logs), at the end, where a short tail shows them.
[ -f bin/test-results.xml ] && awk '/<test .*result="Fail"/,/<\/test>/' bin/test-results.xml
total=$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' bin/test-output.txt | tail -1)
read -r t e f s <<<"$(echo "$total" | grep -oE '[0-9]+' | tr '\n' ' ')"
echo "$(( ${t:-0} - ${e:-0} - ${f:-0} - ${s:-0} )) passed, $(( ${e:-0} + ${f:-0} )) failed, ${s:-0} skipped"
[ -n "$total" ] && [ "$rc" = 0 ]
