#!/bin/sh
# TLS for stubs/mgmt_server.py, the management server stand-in: a CA made here and a certificate
# for DNS:localhost signed by it, under stubs/state/tls/ (kept when present), then the CA is
# trusted system-wide (update-ca-certificates also fills Mono's store). Run as root; safe to rerun.
# Each CA gets a name of its own: Mono picks an issuer by name, and other checkouts may have trusted theirs.
set -e
dir="$(cd "$(dirname "$0")" && pwd)/state/tls"
mkdir -p "$dir"
cd "$dir"
if [ ! -s ca.crt ] || [ ! -s localhost.crt ] || [ ! -s localhost.key ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=TSAgent stub CA $(hostname) $(date +%s%N)" \
        -keyout ca.key -out ca.crt 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" \
        -keyout localhost.key -out localhost.csr 2>/dev/null
    printf 'subjectAltName=DNS:localhost\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' > localhost.ext
    openssl x509 -req -in localhost.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 \
        -extfile localhost.ext -out localhost.crt 2>/dev/null
fi
cp ca.crt "/usr/local/share/ca-certificates/tsagent-stub-ca-$(echo "$dir" | md5sum | cut -c1-8).crt"
update-ca-certificates >/dev/null 2>&1
echo "stub CA trusted; server certificate: $dir/localhost.crt"
