#!/usr/bin/env bash
# Starts the service on this machine with its stand-ins from stubs/: puts the PBX's ini where config.json
# points, makes a self-signed certificate where config.json points if none is there, starts the stand-in
# licence, update and public-IP server, then runs the service in the foreground (port 443 needs root).
set -euo pipefail
cd "$(dirname "$0")/.."
setting() { python3 -c 'import json, sys; print(json.load(open("src/config.json"))[sys.argv[1]])' "$1"; }

bin_path=$(setting LinuxDefaultBinPath)
mkdir -p "$bin_path"
cp stubs/3CXPhoneSystem.ini "$bin_path"

certificate=$(setting CertificatePath)
if [ ! -f "$certificate" ]; then
  mkdir -p "$(dirname "$certificate")"
  keys=$(mktemp -d)
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost -keyout "$keys/key.pem" -out "$keys/cert.pem"
  openssl pkcs12 -export -inkey "$keys/key.pem" -in "$keys/cert.pem" -out "$certificate" -passout "pass:$(setting CertificatePassword)"
  rm -r "$keys"
fi

dotnet build stubs/Servers
dotnet build src
servers=$(setting LicenseServerUrl | python3 -c 'from urllib.parse import urlsplit; u = urlsplit(input()); print(f"{u.scheme}://{u.netloc}")')
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll --urls "$servers" --latest 1.0.0.0 --Logging:LogLevel:Default Warning &
trap 'kill $!' EXIT
dotnet src/bin/Debug/net10.0/O365SyncService.dll
