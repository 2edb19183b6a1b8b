#!/bin/sh
# Starts Debian's prosody on 127.0.0.1 (5222 STARTTLS, 5223 direct TLS) in the foreground, with its
# data and a new self-signed certificate in the folder given (default /tmp/zenlavo-prosody).
export PROSODY_DIR="${1:-/tmp/zenlavo-prosody}"
mkdir -p "$PROSODY_DIR"
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost \
	-keyout "$PROSODY_DIR/localhost.key" -out "$PROSODY_DIR/localhost.crt" 2>/dev/null
exec prosody -F --config "$(dirname "$0")/prosody.cfg.lua"
