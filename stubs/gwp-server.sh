#!/usr/bin/env bash
# Starts the stand-in for the GWP, GWP secure and GMS web services (stubs/GwpServer, built with the
# solution) on 127.0.0.1: plain HTTP on the given port (default 18080), HTTPS on the next one.
# Its self-signed certificate for gms.gateway.example is made with openssl when missing.
set -e
cd "$(dirname "$0")"
nPort=${1:-18080}
if [ ! -f cert/server.pfx ]; then
    mkdir -p cert
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=gms.gateway.example" \
        -addext "subjectAltName=DNS:gms.gateway.example" -keyout cert/server.key -out cert/server.pem 2>/dev/null
    openssl pkcs12 -export -in cert/server.pem -inkey cert/server.key -out cert/server.pfx -passout pass:gwp \
        -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
exec mono GwpServer/bin/Debug/net48/GwpServer.exe "$nPort" cert/server.pfx
