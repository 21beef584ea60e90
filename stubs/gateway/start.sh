#!/usr/bin/env bash
# Starts the gateway stand-in (gateway.py) in the foreground; it runs until stopped.
# Programs reach it with http_proxy=http://127.0.0.1:$GATEWAY_PORT.
#   GATEWAY_PORT     port on 127.0.0.1                 (default 8888)
#   GATEWAY_API_KEY  the x-api-key it accepts           (default YOUR_API_KEY, the dev key)
#   GATEWAY_DIR      CA, certificate and records.jsonl  (default ~/.cache/program-gateway)
# On first start it makes a CA and a certificate for the three endpoint host names with openssl
# and registers the CA with Mono (cert-sync --user); each CA gets its own name, so that Mono finds
# the right one among those registered before.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dir=${GATEWAY_DIR:-$HOME/.cache/program-gateway}
mkdir -p "$dir"
cd "$dir"
if [ ! -f server.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 \
    -subj "/CN=Program gateway stand-in CA $(date +%s%N)" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=agent-api.example" 2>/dev/null
  printf 'subjectAltName=DNS:agent-api.example,DNS:api.staging-gateway.example,DNS:api.cloud-gateway.example\nextendedKeyUsage=serverAuth\n' > san.ext
  openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out server.pem -days 825 -extfile san.ext 2>/dev/null
fi
cert-sync --quiet --user ca.pem
exec python3 "$here/gateway.py" "${GATEWAY_PORT:-8888}" "${GATEWAY_API_KEY:-YOUR_API_KEY}" server.pem server.key "$dir/records.jsonl"
