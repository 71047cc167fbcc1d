#!/bin/bash
# Installs what this machine lacks, builds, starts the stand-ins' hosts and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-complete postgresql python3-aiosmtpd xvfb xauth libgdiplus"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build Dralanix.sln -nologo -v q
bash stubs/hosts.sh
export MONO_REGISTRY_PATH=$PWD/stubs/registry MONO_EVENTLOG_TYPE=local:$PWD/.run/eventlog MONO_IOMAP=all
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
status=0
xvfb-run -a mono "$runner" tests/*/bin/Debug/net48/*.Tests.dll -noshadow | tee .run/tests.txt || status=$?
awk '/Total:/ { for (i = 1; i < NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Errors:") e += $(i+1); if ($i == "Failed:") f += $(i+1); if ($i == "Skipped:") s += $(i+1) } }
     END { print t - e - f - s " passed, " e + f " failed, " s " skipped" }' .run/tests.txt
exit $status
