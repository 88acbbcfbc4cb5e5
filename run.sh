#!/bin/sh
# Starts the game on the device stand-in: links /Application and /Documents to this checkout (as on the device),
# builds, and runs. The run protocol (wait, tap, down/move/up, type, screen) is read on standard input.
set -e
cd "$(dirname "$0")"
mkdir -p Documents
ln -sfn "$PWD/Application" /Application
ln -sfn "$PWD/Documents" /Documents
dotnet build VelbeNix.csproj -nologo -v q -clp:ErrorsOnly >&2
exec dotnet bin/Debug/net10.0/VelbeNix.dll
