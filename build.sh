#!/usr/bin/env bash
# Builds the plug-in, the Smartpoint stand-in, the replacements in stubs/ and the example that does Smartpoint's part
# (WPF: it only builds here), starts the replacements on 127.0.0.1,
# runs the tests under Mono and stops the replacements again. Installs Mono (mono-devel) where it is missing.
set -euo pipefail
cd "$(dirname "$0")"

if [ "$(dpkg-query -W -f='${Status}' mono-devel 2>/dev/null)" != "install ok installed" ]; then
    sudo=$([ "$(id -u)" = 0 ] || echo sudo)
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mono-devel >/dev/null
fi

dotnet build src/DorvaRen.csproj -c Release -nologo
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -nologo
dotnet build stubs/CyvivoApi/CyvivoApi.csproj -c Release -nologo
dotnet build examples/SmartpointHost/SmartpointHost.csproj -c Release -nologo
dotnet build tests/DorvaRen.Tests/DorvaRen.Tests.csproj -c Release -nologo

dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 14330 src/Database/DorvaRen.sql &
servers=$!
dotnet stubs/CyvivoApi/bin/Release/net10.0/CyvivoApi.dll 14380 stubs/CyvivoApi/cyvivo-data.json &
servers="$servers $!"
trap 'kill $servers 2>/dev/null || true' EXIT
for port in 14330 14380; do
    for _ in $(seq 100); do
        (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 0.2
    done
done

log=$(mktemp)
status=0
(cd tests/DorvaRen.Tests/bin/Release/net48 && mono xunit.console.exe DorvaRen.Tests.dll -noappdomain) | tee "$log" || status=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
    while read -r total errors failed skipped; do echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; done
rm -f "$log"
exit $status
