#!/usr/bin/env bash
# Machine setup (run as root; safe to run again): installs Mono and Xvfb (the add-in's WinForms
# UI context needs an X display: run it under xvfb-run), makes the HTTPS certificate of the
# stand-in DalnoTix server (stubs/DalnoTixServer) for localhost and makes the system and Mono trust
# it. It starts nothing.
set -euo pipefail
cd "$(dirname "$0")"

export DEBIAN_FRONTEND=noninteractive
if ! dpkg -s mono-complete ca-certificates openssl xvfb xauth >/dev/null 2>&1; then
    apt-get update
    apt-get install -y mono-complete ca-certificates openssl xvfb xauth
fi

certs=DalnoTixServer/certs
mkdir -p "$certs"
if [ ! -f "$certs/localhost.pfx" ] || ! openssl x509 -checkend 86400 -noout -in "$certs/localhost.crt" >/dev/null 2>&1; then
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=localhost" \
        -keyout "$certs/localhost.key" -out "$certs/localhost.crt" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth"
    openssl pkcs12 -export -passout pass: -inkey "$certs/localhost.key" -in "$certs/localhost.crt" -out "$certs/localhost.pfx"
fi

# Debian's Mono takes its trusted certificates from the system store.
cp "$certs/localhost.crt" /usr/local/share/ca-certificates/melrolor-localhost.crt
update-ca-certificates >/dev/null
if command -v cert-sync >/dev/null; then
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
