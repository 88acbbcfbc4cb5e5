#!/bin/sh
# Starts the game on the device stand-in: links /Application and /Documents to this checkout (as on the device),
# builds, and runs. The run protocol (wait, tap, down/move/up, type, screen) is read on standard input.
set -e
cd "$(dirname "$0")"
mkdir -p Documents
ln -sfn "$PWD/Application" /Application
ln -sfn "$PWD/Documents" /Documents
out=$(dotnet build VelbeNix.csproj -nologo -v q 2>&1) || { echo "$out" >&2; exit 1; }
# The connectivity check (Web.CheckNetworkConnection) asks this machine: online when something listens there.
export NETWORK_CHECK_ENDPOINT="${NETWORK_CHECK_ENDPOINT:-127.0.0.1:8631}"
exec dotnet bin/Debug/net10.0/VelbeNix.dll
