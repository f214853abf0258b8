#!/usr/bin/env bash
# Starts the game: the scoreboard stand-in on 127.0.0.1 and the console player pointed at it
# through http_proxy and https_proxy, trusting the certificate the server made (SSL_CERT_FILE);
# the server stops when the player exits. Arguments go to the player
# (a scene name). Commands are typed on standard input.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.slnx -nologo -v q -clp:NoSummary >&2
PORT=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
CERT=$(mktemp)
dotnet stubs/Scoreboard/bin/Debug/net10.0/Scoreboard.dll --urls "http://127.0.0.1:$PORT" --cert "$CERT" --Logging:LogLevel:Default=Warning &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true; rm -f "$CERT"' EXIT
for _ in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break; sleep 0.1; done
http_proxy="http://127.0.0.1:$PORT" https_proxy="http://127.0.0.1:$PORT" SSL_CERT_FILE="$CERT" dotnet player/bin/Debug/net10.0/Player.dll "$@"
