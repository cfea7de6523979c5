#!/usr/bin/env bash
# Starts SelneVel on the device stand-in against the server stand-in: the server in the background,
# the device in the foreground, reading commands from the terminal (or a pipe). Quitting the device
# stops the server. Arguments are passed to the device (e.g. --home devices/phone2).
set -eu
cd "$(dirname "$0")/.."
dotnet build stubs/ThunderCloudServer/ThunderCloudServer.csproj -v quiet -nologo -clp:NoSummary -clp:ErrorsOnly
dotnet build stubs/AndroidDevice/AndroidDevice.csproj -v quiet -nologo -clp:NoSummary -clp:ErrorsOnly
mkdir -p devices
(cd stubs/ThunderCloudServer/bin/Debug/net10.0 && exec dotnet ThunderCloudServer.dll) > devices/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 100); do
  grep -q "ThunderCloud stand-in" devices/server.log && break
  kill -0 $server 2>/dev/null || { cat devices/server.log; exit 1; }
  sleep 0.2
done
cat devices/server.log
dotnet run --no-build --project stubs/AndroidDevice -- --home devices/phone1 --network-settings stubs/AndroidDevice/SelneVelNetworkSettings.xml "$@"
