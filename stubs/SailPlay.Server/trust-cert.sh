#!/usr/bin/env bash
# Stand-in for the SailPlay API server: makes the localhost certificate the stand-in serves HTTPS with
# (certs/localhost.pfx, SAN localhost and 127.0.0.1) if absent, and has this machine trust it
# (/usr/local/share/ca-certificates + update-ca-certificates), so .NET's HttpClient accepts it. Idempotent.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/certs"
trusted=/usr/local/share/ca-certificates/sailplay-stand-in-localhost.crt
mkdir -p "$dir"
if [ ! -f "$dir/localhost.pfx" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -addext "extendedKeyUsage=serverAuth" \
        -keyout "$dir/localhost.key" -out "$dir/localhost.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$dir/localhost.key" -in "$dir/localhost.crt" \
        -out "$dir/localhost.pfx" -passout pass:
fi
if ! cmp -s "$dir/localhost.crt" "$trusted"; then
    cp "$dir/localhost.crt" "$trusted"
    update-ca-certificates >/dev/null 2>&1
fi
