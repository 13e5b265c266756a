#!/usr/bin/env bash
# Starts the stand-in server, makes a client certificate with openssl and runs the example
# against it. Usage: bash examples/run.sh [password]   (a wrong password shows the failure)
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Elnerex.Wildcat.RestClient.slnx -nologo -v quiet
work=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=wildcat-example \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
openssl pkcs12 -export -legacy -in "$work/cert.pem" -inkey "$work/key.pem" -out "$work/client.p12" -passout pass:example
dotnet stubs/WildcatServer/bin/Debug/net10.0/WildcatServer.dll --port 5080 &
server=$!
trap 'kill $server; rm -rf "$work"' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done
MONO_IOMAP=all xvfb-run -a mono examples/Example/bin/Debug/net48/Example.exe \
    http://127.0.0.1:5080/ ann@example.com "${1:-ann-secret}" "$work/client.p12" example
