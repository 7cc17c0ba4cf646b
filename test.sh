#!/usr/bin/env bash
# Builds everything, starts the stand-in GWP server (stubs/gwp-server.sh) with its certificate
# trusted for Mono in a private store, runs the tests under Mono and stops the stand-in.
set -e
cd "$(dirname "$0")"
dotnet build Security.sln
unset http_proxy https_proxy no_proxy HTTP_PROXY HTTPS_PROXY NO_PROXY
stubs/gwp-server.sh 18080 > stubs/gwp-server.log 2>&1 &
nServerPid=$!
trap 'kill $nServerPid' EXIT
for i in $(seq 100); do
    (echo > /dev/tcp/127.0.0.1/18081) 2>/dev/null && break
    sleep 0.2
done
export XDG_CONFIG_HOME="$PWD/.test-home"
cert-sync --user stubs/cert/server.pem > /dev/null
dotnet test Security.sln --no-build
