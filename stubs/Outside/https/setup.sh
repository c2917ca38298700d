#!/usr/bin/env bash
# Makes the outside stand-ins (stubs/Outside) able to serve https on 127.0.0.1, which Packeta's SOAP
# client (BasicHttpsBinding) insists on: creates a self-signed certificate for 127.0.0.1/localhost
# once, keeps it and its key in /etc/fendalia-outside/, and adds it to the machine's trusted
# certificates (/usr/local/share/ca-certificates + update-ca-certificates), which .NET on Linux
# trusts. Needs root; safe to run again.
set -euo pipefail

dir=/etc/fendalia-outside
crt=$dir/outside.crt
key=$dir/outside.key
trusted=/usr/local/share/ca-certificates/fendalia-outside.crt

if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
    apt-get update
    apt-get install -y openssl ca-certificates
fi

if [ ! -s "$crt" ] || [ ! -s "$key" ]; then
    mkdir -p "$dir"
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
        -subj "/CN=Fendalia outside stand-ins" \
        -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" \
        -keyout "$key" -out "$crt" 2>/dev/null
    chmod 644 "$crt" "$key"
fi

if ! cmp -s "$crt" "$trusted"; then
    cp "$crt" "$trusted"
    update-ca-certificates >/dev/null
fi
echo "https certificate for the outside stand-ins: $crt (key $key), trusted on this machine"
