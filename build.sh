#!/usr/bin/env bash
# Builds the plug-in and the Smartpoint stand-in; fails on any build error.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build src/DorvaRen.csproj -c Release -nologo
